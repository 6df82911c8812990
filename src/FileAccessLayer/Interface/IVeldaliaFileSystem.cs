/*
 * File-system wrapper for INI settings, the application log, whole-file writes, existence checks,
 * deletes and directory moves. Each setting is addressed by file path, section and setting name.
 */
namespace ZalraTix.FileAccessLayer.Interface
{
    public interface IVeldaliaFileSystem
    {
        string GetIniSetting(string settingsFilePath, string sectionName, string settingName);
        void SaveIniSetting(string settingsFilePath, string sectionName, string settingName, string settingValue);

        void WriteMessageToAppLog(string message);

        void WriteContentsToFile(string fileName, string contents);

        bool FileExists(string path);

        bool DirectoryExists(string folderPath);

        void DeleteLogFile();

        string[] ReadLogFile();

        void DeleteFile(string filePath);

        void MoveDirectory(string sourceFolderPath, string destinationFolderPath);

        void CreateDirectory(string path);
    }
}
