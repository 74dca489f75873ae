// Stand-in for the host SDK (PrisaDex.MLInfrastructure.Interfaces): interfaces of the host's services, written from this repo's callers.
using System.Windows;

namespace PrisaDex.MLInfrastructure.Interfaces
{
    public interface ISavableModel<T>
    {
        bool IsDefault { get; }

        T Copy();
    }

    /// <summary>The host's file and message dialogs (WPF in the real host).</summary>
    public interface ICommonDialogService
    {
        bool ShowSaveFileDialog(object owner, string defaultPath, string defaultExtension, string filter, bool overwritePrompt, out string fileName);

        bool ShowOpenFileDialog(object owner, string title, string defaultExtension, string filter, string initialDirectory, out string fileName);

        MessageBoxResult ShowSaveDontSaveMessageBox(object owner, string message, string caption);
    }
}
