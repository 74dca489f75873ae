/*
 * Connects the UI to curve files: it shows save and open dialogs through the dialog service and
 * hands reading to an ICurveReader and writing to its own CurveFileWriter. Both dialogs share one
 * settings key for the last folder, so opening a file also moves the default save location.
 */
using System;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MLInfrastructure.Exceptions;
using PrisaDex.MLInfrastructure.Interfaces;
using MCSPlatformCommon.Interfaces;
using System.IO;
using System.Windows;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public class CurveFileService : ICurveFileService
    {
        private readonly ICommonDialogService dialogService;
        private readonly IUserPreferences userPreferences;
        private readonly IUserInterfaceSettings userInterfaceSettings;

        public const string CurveFileFilter = "Curve Files (*.curve;*.340)|*.curve;*.340";
        public const string CurveExtension = "curve";
        public const string ThreeFortyExtension = "340";

        private const string CurveFilePathKey = "CurveFileServicePath";

        private readonly ICurveReader curveFileReader;
        private readonly CurveFileWriter curveFileWriter = new CurveFileWriter();

        public CurveFileService(Func<ICurveReader> curveReaderFactory, ICommonDialogService dialogService, IUserPreferences userPreferences, IUserInterfaceSettings userInterfaceSettings)
        {
            // The factory runs once; every read goes through this reader.
            curveFileReader = curveReaderFactory.Invoke();

            this.dialogService = dialogService;
            this.userPreferences = userPreferences;
            this.userInterfaceSettings = userInterfaceSettings;
        }

        #region ICurveFileService
        public bool ShowSaveAsDialog(Curve curve, object owner, out string fileName)
        {
            var name = string.IsNullOrEmpty(curve.Name) ? "New Curve" : curve.Name;
            // A remembered folder wins; otherwise the path is the documents folder joined with the
            // curve name, or "New Curve" if the name is empty. The remembered value is only a
            // directory, so that path carries no file name.
            var path = userInterfaceSettings.GetValue(CurveFilePathKey) as string ?? Path.Combine(userPreferences.PreferredDocumentsFolder, name);

            var result = dialogService.ShowSaveFileDialog(owner, path, null, CurveFileFilter, true, out fileName);

            if (result)
            {
                // Stores just the folder of the chosen file, e.g. choosing dir/a.curve stores dir.
                userInterfaceSettings.SetValue(CurveFilePathKey, Path.GetDirectoryName(fileName));
            }

            return result;
        }

        public bool ShowOpenFileDialog(object owner, out string fileName)
        {
            var savedPath = userInterfaceSettings.GetValue(CurveFilePathKey) as string;
            string defaultPath = savedPath ?? userPreferences.PreferredDocumentsFolder;

            var result = dialogService.ShowOpenFileDialog(owner, null, null, CurveFileFilter, defaultPath, out fileName);
            if (result)
            {
                userInterfaceSettings.SetValue(CurveFilePathKey, Path.GetDirectoryName(fileName));
            }

            return result;
        }

        public MessageBoxResult SavePrompt(object owner, string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            return dialogService.ShowSaveDontSaveMessageBox(owner, $"Save changes to {fileName}?", "Save Curve");
        }

        public Curve ReadCurveFile(string file)
        {
            return curveFileReader.ReadFile(file);
        }

        public void WriteCurveFile(Curve curve, string fileName)
        {
            try
            {
                // Null or empty names fall back to "New Curve.curve" in the documents folder,
                // which the writer saves in the .curve layout.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.Combine(userPreferences.PreferredDocumentsFolder, "New Curve." + CurveExtension);
                }

                curveFileWriter.WriteToFile(curve, fileName);
            }
            catch (AggregateException e)
            {
                // Only AggregateException is converted, using the inner message when there is one;
                // the writer's IOException passes through unchanged.
                throw new OperationFailedException(e.InnerException?.Message ?? e.Message);
            }
        }
        #endregion
    }
}
