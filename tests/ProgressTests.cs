/*
 * Checks that SPlayerPrefs keys set with the backup flag are written once each to the backup file
 * and return after a non-fresh start, while a key set without it is neither written nor restored.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProgressTests : Play
{
    [Fact]
    public void KeySetWithBackupComesBackOnAFreshInstall()
    {
        Launch();
        SPlayerPrefs.SetInt("Level1_gotDB", 1, true);
        SPlayerPrefs.SetInt("Level1_gotDB", 0, true);
        SPlayerPrefs.SetInt("Level1_gotDB", 1, true);
        SPlayerPrefs.SetBool("NoBackup", true, false);
        // A key and value holding commas and braces must survive the file intact.
        SPlayerPrefs.SetString("Name, {1}", "Goku, {Picollo}", true);
        string file = File.ReadAllText(Backup.GetFile());
        Assert.Contains("\"key\":\"Level1_gotDB\"", file.Replace(" ", ""));
        Assert.DoesNotContain("NoBackup", file);
        Assert.Equal(1, file.Split(new[] { "Level1_gotDB" }, System.StringSplitOptions.None).Length - 1);

        Launch(fresh: false);
        Assert.True(SPlayerPrefs.HasKey("Level1_gotDB"));
        Assert.Equal(1, SPlayerPrefs.GetInt("Level1_gotDB"));
        Assert.False(SPlayerPrefs.HasKey("NoBackup"));
        Assert.Equal("Goku, {Picollo}", PlayerPrefs.GetString("Name, {1}"));
    }
}
