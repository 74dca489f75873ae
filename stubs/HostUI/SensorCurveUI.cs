// Stand-in for the host application's sensor-curve screens (PrisaDex.MCSPlatform.SensorCurves.ViewModels; not the 004 library):
// the curve picker dialog and the list of curves in an instrument, written from this repo's callers. The dialog is plain (picks nothing).
// The stand-ins are built before the 004 library, so a curve (PrisaDex.MCSPlatform.SensorCurves.Curve) is held as an object here.
using System.Collections.ObjectModel;

namespace PrisaDex.MCSPlatform.SensorCurves.ViewModels
{
    /// <summary>A curve in a location of an instrument (1-20 standard, 21 and up user curves); an empty location has no curve.</summary>
    public class CurveViewModel
    {
        public CurveViewModel(int location, object curve)
        {
            Location = location;
            OriginalCurve = curve;
        }

        public int Location { get; }

        /// <summary>The curve (a PrisaDex.MCSPlatform.SensorCurves.Curve), null for an empty location.</summary>
        public object OriginalCurve { get; }

        /// <summary>The curve's name.</summary>
        public string Description => OriginalCurve?.GetType().GetProperty("Name")?.GetValue(OriginalCurve) as string ?? string.Empty;
    }

    /// <summary>What the user picked in the curve picker: a curve file to load, a curve already present, or a sensor type without curve.</summary>
    public class CurveSelectionResult
    {
        /// <summary>The curve read from the picked file (a PrisaDex.MCSPlatform.SensorCurves.Curve).</summary>
        public object CurveImportResult { get; set; }

        public CurveViewModel ExistingCurveResult { get; set; }

        public KeyValuePair<string, Enum> SelectedNoCurveSensorType { get; set; }
    }

    public interface ICurveSelectionDialogService
    {
        /// <summary>Shows the curve picker; null when the user cancels.</summary>
        CurveSelectionResult LaunchCurveSelectionDialog(IReadOnlyCollection<KeyValuePair<string, Enum>> availableSensorTypes, bool isDriverConnected);
    }

    /// <summary>Plain stand-in of the host's curve picker: no dialog, nothing picked.</summary>
    public class CurveSelectionDialogService : ICurveSelectionDialogService
    {
        public CurveSelectionResult LaunchCurveSelectionDialog(IReadOnlyCollection<KeyValuePair<string, Enum>> availableSensorTypes, bool isDriverConnected)
        {
            return null;
        }
    }

    /// <summary>The curves the host read from the connected instrument.</summary>
    public interface ICurveMonitorService
    {
        ObservableCollection<CurveViewModel> InstrumentCurves { get; }

        ObservableCollection<CurveViewModel> UserCurves { get; }

        void AddUserCurve(CurveViewModel curve);
    }

    /// <summary>Stand-in of the host's curve list: holds what it is given (no instrument is read).</summary>
    public class CurveMonitorService : ICurveMonitorService
    {
        public const int FirstUserCurveLocation = 21;

        public ObservableCollection<CurveViewModel> InstrumentCurves { get; } = new ObservableCollection<CurveViewModel>();

        public ObservableCollection<CurveViewModel> UserCurves { get; } = new ObservableCollection<CurveViewModel>();

        /// <summary>Puts the curve into its user location, replacing what was there.</summary>
        public void AddUserCurve(CurveViewModel curve)
        {
            var index = curve.Location - FirstUserCurveLocation;
            if (index >= 0 && index < UserCurves.Count)
            {
                UserCurves[index] = curve;
            }
            else
            {
                UserCurves.Add(curve);
            }
        }
    }
}
