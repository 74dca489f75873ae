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

        MessageBoxResult ShowMessageBox(object owner, string message, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None);

        void ShowErrorDialog(object owner, string caption, string message);
    }

    /// <summary>The host's dialogs, plain: no dialog opens here, so each is cancelled.</summary>
    public class CommonDialogService : ICommonDialogService
    {
        public bool ShowSaveFileDialog(object owner, string defaultPath, string defaultExtension, string filter, bool overwritePrompt, out string fileName)
        {
            fileName = null;
            return false;
        }

        public bool ShowOpenFileDialog(object owner, string title, string defaultExtension, string filter, string initialDirectory, out string fileName)
        {
            fileName = null;
            return false;
        }

        public MessageBoxResult ShowSaveDontSaveMessageBox(object owner, string message, string caption) => MessageBoxResult.Cancel;

        public MessageBoxResult ShowMessageBox(object owner, string message, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None) => defaultResult;

        public void ShowErrorDialog(object owner, string caption, string message)
        {
        }
    }
}
