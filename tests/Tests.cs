/*
 * Runs two console tools under mono, each in a fresh temporary directory that serves as both
 * working directory and XDG_CONFIG_HOME, and then checks the files left there. The hosts-mapping
 * tool must add its mapping once, cope with a read-only file and print the reason when it fails.
 * The import tool must install the rows of its XML package and replace only local files older than
 * the package's timestamps.
 */
using System.Data;
using System.Diagnostics;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Four levels up from the test output directory, where both tool projects and the package XML
    /// are found.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    const string Hosts = "\\drivers\\etc\\hosts";
    const string Mapping = "203.0.113.10 webhost.example";

    static string Run(string exe, string dir)
    {
        var start = new ProcessStartInfo("mono") { ArgumentList = { Path.Combine(Root, exe) }, WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        // Keeps the tool's writes inside the temp directory, where Installed expects them.
        start.Environment["XDG_CONFIG_HOME"] = dir;
        start.Environment["LANG"] = "C.UTF-8";
        using var process = Process.Start(start)!;
        // Reading all output before WaitForExit keeps a full output pipe from blocking the child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    static string RunHosts(string dir) => Run("追加hosts映射/bin/Debug/net48/追加hosts映射.exe", dir);
    static string RunImport(string dir) => Run("导入配置文件/bin/Debug/net48/导入配置文件.exe", dir);

    static DataRow[] Package()
    {
        var table = new DataTable();
        table.ReadXml(Path.Combine(Root, "导入配置文件/配置文件包.xml"));
        return table.Rows.Cast<DataRow>().ToArray();
    }

    /// <summary>
    /// Leading backslashes are trimmed so the folder is joined beneath the install directory.
    /// </summary>
    static string Installed(string dir, DataRow row) =>
        Path.Combine(dir, "Excel催化剂", ((string)row["文件夹"]).TrimStart('\\'), (string)row["文件名"]);

    [Fact]
    public void HostsMappingIsAddedOnce()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The second run must leave exactly one mapping line.
        RunHosts(dir);
        var output = RunHosts(dir);
        Assert.Contains("hosts文件的IP映射已完成", output);
        Assert.Single(File.ReadAllLines(Path.Combine(dir, Hosts)), Mapping);
    }

    [Fact]
    public void ReadOnlyHostsWithCommentedMappingGetsTheMapping()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var hosts = Path.Combine(dir, Hosts);
        File.WriteAllLines(hosts, ["127.0.0.1 localhost", "#" + Mapping]);
        File.SetAttributes(hosts, FileAttributes.ReadOnly);
        RunHosts(dir);
        // A commented-out mapping does not count, so a blank line and the live mapping are
        // appended.
        Assert.Equal(["127.0.0.1 localhost", "#" + Mapping, "", Mapping], File.ReadAllLines(hosts));
        Assert.False(File.GetAttributes(hosts).HasFlag(FileAttributes.ReadOnly));
    }

    [Fact]
    public void HostsErrorShowsTheReason()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // A directory at the hosts path makes the write fail.
        Directory.CreateDirectory(Path.Combine(dir, Hosts));
        Assert.Matches("程序出错，出错原因为：\n.*hosts", RunHosts(dir));
    }

    [Fact]
    public void PackagedFilesAreInstalled()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        RunImport(dir);
        Assert.All(Package(), row => Assert.Equal((byte[])row["文件内容"], File.ReadAllBytes(Installed(dir, row))));
    }

    [Fact]
    public void OnlyFilesOlderThanThePackageAreOverwritten()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var rows = Package();
        var (older, newer) = (rows[0], rows[1]);
        foreach (var (row, days) in new[] { (older, -1), (newer, 1) })
        {
            var path = Installed(dir, row);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, "本地");
            // With package time T, the first file is dated T minus one day and must be replaced,
            // and the second is dated T plus one day and must be kept.
            File.SetLastWriteTimeUtc(path, DateTimeOffset.Parse((string)row["文件修改时间"]).UtcDateTime.AddDays(days));
        }
        RunImport(dir);
        Assert.Equal((byte[])older["文件内容"], File.ReadAllBytes(Installed(dir, older)));
        Assert.Equal("本地", File.ReadAllText(Installed(dir, newer)));
    }
}
