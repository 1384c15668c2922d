/*
 * Tests FileUpdateManager, which is given a source folder, a target folder and a program as stored
 * arguments, copies the source tree over the target and reports a status with a percent. The
 * helper reads the reports as soon as Install returns, so these tests rely on Install finishing
 * all its reporting before it returns.
 */
using FendeVel.Managers;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SoltaRa.Tests;

public class FileUpdateManagerTests
{
    private static List<(FileUpdateStatus, int)> Install(params string[] args)
    {
        var reports = new List<(FileUpdateStatus, int)>();
        // Install takes no arguments of its own, so the stored arguments must be in place first.
        FileUpdateManager.Instance.StoreArgs(args);
        FileUpdateManager.Instance.Install((status, percent) => reports.Add((status, percent)));
        // There is no wait here: every report has to have arrived by the time Install returns.
        return reports;
    }

    [Fact]
    public void InstallCopiesEveryFileOverTheTargetAndStartsTheProgram()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string source = Path.Combine(root, "new");
        string target = Path.Combine(root, "app");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(source, "a.txt"), "new a");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "new b");
        // A pre-existing a.txt checks that files are overwritten rather than skipped.
        File.WriteAllText(Path.Combine(target, "a.txt"), "old a");

        // The third argument is the program; /bin/true exits at once. With two files, Updating is
        // reported at 50 and then at 100, one step per file.
        var reports = Install(source, target, "/bin/true");

        Assert.Equal("new a", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("new b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        Assert.Equal(new List<(FileUpdateStatus, int)>
        {
            (FileUpdateStatus.Start, 0), (FileUpdateStatus.Updating, 50), (FileUpdateStatus.Updating, 100),
            (FileUpdateStatus.UpdateSuccess, 100), (FileUpdateStatus.Finish, 100)
        }, reports);
    }

    [Fact]
    public void InstallWithAMissingArgumentReportsParamErrorAndCopiesNothing()
    {
        string source = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "new a");
        // The target is a sibling path that does not exist, and only two arguments are passed.
        string target = Path.Combine(source, "..", "missing-target-" + Path.GetFileName(source));

        var reports = Install(source, target);

        Assert.Equal(new List<(FileUpdateStatus, int)> { (FileUpdateStatus.Start, 0), (FileUpdateStatus.ParamError, 0), (FileUpdateStatus.Exit, 0) }, reports);
        // The target was never created, so nothing was copied before the parameter check failed.
        Assert.False(Directory.Exists(target));
    }
}
