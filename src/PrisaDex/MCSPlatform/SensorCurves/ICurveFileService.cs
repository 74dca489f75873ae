/*
 * Open and save-as dialogs that return the chosen name as an out parameter, a save prompt, and
 * curve file reading and writing.
 */
using System.Windows;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public interface ICurveFileService
    {
        bool ShowSaveAsDialog(Curve curve, object owner, out string fileName);

        bool ShowOpenFileDialog(object owner, out string fileName);

        MessageBoxResult SavePrompt(object owner, string filePath);

        Curve ReadCurveFile(string file);

        void WriteCurveFile(Curve curve, string fileName);
    }
}
