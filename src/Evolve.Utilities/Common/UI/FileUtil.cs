using Microsoft.Win32;

namespace RalveZo.Common.UI;

public static class FileUtil
{

    /// <summary>
    /// Prompt user to import a JSON file
    /// </summary>
    /// <param name="dialogTitle">Title of the file dialog</param>
    /// <returns>Full path to file</returns>
    public static string ImportJsonButton_Click(string dialogTitle)
    {
      return ImportButton_Click(dialogTitle, "JSON (*.json)|*.json|All files (*.*)|*.*");
    }

    /// <summary>
    /// Prompt user to import a txt file
    /// </summary>
    /// <param name="dialogTitle">Title of the file dialog</param>
    /// <returns>Full path to file</returns>
    public static string ImportTxtButton_Click(string dialogTitle)
    {
      return ImportButton_Click(dialogTitle, "txt files (*.txt)|*.txt|All files (*.*)|*.*");
    }

    /// <summary>
    /// The filter takes description|pattern pairs separated by '|', as in the JSON and txt helpers
    /// above.
    /// </summary>
    public static string ImportButton_Click(string dialogTitle, string fileTypeFilter)
    {
      // Configure open file dialog box
      var dialog = new OpenFileDialog
      {
        Title = dialogTitle,
        Filter = fileTypeFilter
      };

      // Show open file dialog box
      dialog.ShowDialog();
      
      // Callers get FileName as the dialog leaves it; the ShowDialog result is not passed on.
      return dialog.FileName;
    }
}
