/*
 * Copies each file of a folder into another folder, keeping its relative path, and then starts a
 * program. StoreArgs must come before Install. Install reports each stage through the callback on
 * the caller's own thread, in one of three ways: Start, ParamError, Exit; or Start, Updating for
 * each file, UpdateSuccess, Finish; or Exit when a copy throws.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace FendeVel.Managers;

public delegate void FileUpdateCallback(FileUpdateStatus status, int percent);

/// <summary>
/// Copies the unzipped new version (sourceDir) over the program's folder (targetDir), then starts
/// the program again. The arguments come from SoltaRa: sourceDir targetDir program.
/// </summary>
public class FileUpdateManager
{
    public static FileUpdateManager Instance { get; } = new FileUpdateManager();

    /// <summary>
    /// Starts empty, so an Install without StoreArgs fails the length check and reports ParamError.
    /// </summary>
    private string[] mArgs = Array.Empty<string>();

    private FileUpdateManager()
    {
    }

    public void StoreArgs(string[] args)
    {
        mArgs = args;
    }

    public void Install(FileUpdateCallback callback)
    {
        callback(FileUpdateStatus.Start, 0);
        // Only the source folder is checked. A missing target folder is created file by file
        // below.
        if (mArgs.Length < 3 || !Directory.Exists(mArgs[0]))
        {
            callback(FileUpdateStatus.ParamError, 0);
            callback(FileUpdateStatus.Exit, 0);
            return;
        }
        string sourceDir = mArgs[0];
        string targetDir = mArgs[1];
        string program = mArgs[2];

        // Only files are listed, so empty source subfolders are not recreated in the target.
        string[] files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
        int percent = 0;
        try
        {
            for (int i = 0; i < files.Length; i++)
            {
                // A source file sourceDir\lib\a.dll becomes targetDir\lib\a.dll.
                string targetFile = Path.Combine(targetDir, Path.GetRelativePath(sourceDir, files[i]));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);
                File.Copy(files[i], targetFile, true);
                // For 3 files this gives 33, 66 and 100. With no files the loop is skipped, so
                // nothing divides by zero.
                percent = (i + 1) * 100 / files.Length;
                callback(FileUpdateStatus.Updating, percent);
            }
        }
        catch (Exception)
        {
            // Files copied so far stay in place, and the program is not started.
            callback(FileUpdateStatus.Exit, percent);
            return;
        }
        callback(FileUpdateStatus.UpdateSuccess, 100);
        Process.Start(program);
        callback(FileUpdateStatus.Finish, 100);
    }
}
