using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// the app's start, from AppLaunchScene to the home screen
public class StartTests : AppTest
{
    static string Scene() { return SceneManager.GetActiveScene().name; }

    static GameObject Launch(string child)
    {
        return UnityEngine.Object.FindObjectOfType<AppLaunchScene>().transform.Find(child).gameObject;
    }

    // GUITAR_SERVER at a closed port
    static void ServerDown()
    {
        // Port 0 lets the OS pick a free port. Once the listener stops, nothing listens there, so
        // connections to it fail.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Environment.SetEnvironmentVariable("GUITAR_SERVER", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port);
        probe.Stop();
    }

    // the packaged bundles are extracted, the newer ones come from the server and pass their md5 check, then the home screen opens
    [Fact]
    public void BootExtractsAndUpdatesBundlesThenOpensHome()
    {
        // Requests made before this launch are left out of the checks.
        int before = server.Requests.Count;
        SceneManager.LoadScene("AppLaunchScene");

        Assert.True(RunUntil(() => Scene() == "MainUIScene"));
        string[] asked = server.Requests.Skip(before).Select(r => r.Path).ToArray();
        Assert.Contains("/v3/asset_boudle_info", asked);
        // The md5 list is fetched first, then only the bundles it names, in this order.
        Assert.Equal(new[] { "/files/assetbundles/files2.0.0.1.md5", "/files/assetbundles/res/home.bundle", "/files/assetbundles/lua/main.bundle" },
            asked.Where(p => p.StartsWith("/files/assetbundles/")));
        string bundles = Path.Combine(dataPath, "AssetBundles");
        // done.flg holds the version of the bundles now in place.
        Assert.Equal("2.0.0.1", File.ReadAllText(Path.Combine(bundles, "done.flg")).Trim());
        // Each line is "file|md5", and the file's md5 must match it.
        foreach (string line in File.ReadAllLines(Path.Combine(bundles, "files2.0.0.1.md5")))
            Assert.Equal(line.Split('|')[1], UtilTools.md5file(Path.Combine(bundles, line.Split('|')[0])));
    }

    // with the server down the retry button shows; a retry once it is up goes on to the home screen
    [Fact]
    public void RetryAfterTheServerComesUpOpensHome()
    {
        ServerDown();
        SceneManager.LoadScene("AppLaunchScene");
        // One step creates AppLaunchScene before Launch searches it.
        EngineLoop.Step();

        Assert.True(RunUntil(() => Launch("Panel/RetryButton").activeInHierarchy));
        Assert.StartsWith("获取更新", Launch("Panel/DescText").GetComponent<Text>().text);
        // The server is up again before the retry is clicked.
        Environment.SetEnvironmentVariable("GUITAR_SERVER", server.Url);
        Assert.True(UserInput.Click(Launch("Panel/RetryButton")));
        Assert.True(RunUntil(() => Scene() == "MainUIScene"));
    }

    // when the retries fail too, the repair button extracts the packaged bundles again and the app starts without the server
    [Fact]
    public void RepairStartsFromThePackagedBundles()
    {
        ServerDown();
        SceneManager.LoadScene("AppLaunchScene");
        EngineLoop.Step();
        // Two failed retries bring up the repair button.
        for (int i = 0; i < 2; i++)
        {
            Assert.True(RunUntil(() => Launch("Panel/RetryButton").activeInHierarchy));
            Assert.True(UserInput.Click(Launch("Panel/RetryButton")));
        }

        Assert.True(RunUntil(() => Launch("Panel/Repair").activeInHierarchy));
        Assert.True(UserInput.Click(Launch("Panel/Repair")));
        Assert.True(RunUntil(() => Scene() == "MainUIScene"));
        Assert.Equal("2.0.0.0", File.ReadAllText(Path.Combine(dataPath, "AssetBundles", "done.flg")).Trim());
    }

    // a forced update stops the start at the update panel; the APK download's progress shows as the Android side reports it
    [Fact]
    public void ForcedUpdateShowsTheUpdatePanelWithDownloadProgress()
    {
        // A server of its own on a free port, so the forced-update answer stays out of the shared
        // server.
        GuitarServer own = GuitarServer.Start(0);
        try
        {
            own.Set("v3/asset_boudle_info",
                "{\"has_new_version\":true,\"force_update\":true,\"new_version_code\":\"2.1.0\",\"update_description\":\"新版本：调音器更准了\"}");
            Environment.SetEnvironmentVariable("GUITAR_SERVER", own.Url);
            SceneManager.LoadScene("AppLaunchScene");
            EngineLoop.Step();
            UpdatePanel panel = UnityEngine.Object.FindObjectOfType<AppLaunchScene>().updatePanel;
            // The panel stays hidden until the server's answer arrives.
            Assert.False(panel.gameObject.activeSelf);

            Assert.True(RunUntil(() => panel.gameObject.activeInHierarchy));
            Assert.Equal("新版本：调音器更准了", panel.descText.text);
            // A forced update gives no way to close the panel.
            Assert.False(panel.closeButton.activeSelf);
            Assert.True(UserInput.Click(panel.UpdateButton.gameObject));
            Assert.False(panel.UpdateButton.gameObject.activeSelf);
            Assert.Equal("正在后台下载...", panel.progressText.text);

            GameObject bridge = GameObject.Find("NativeBridgeHelper");
            // This sends the progress as the Android side does, as a percent string, to the
            // NativeBridgeHelper object.
            bridge.SendMessage("onDownloadApkProgress", "40");
            Assert.Equal("下载进度:40%", panel.progressText.text);
            // 40% fills the bar to 0.4.
            Assert.Equal(0.4f, panel.progressImage.fillAmount, 3);
            bridge.SendMessage("onDownloadApkProgress", "100");
            Assert.True(RunUntil(() => panel.progressText.text == "正在启动安装..." && !panel.progressBarObj.activeSelf, 2));
            // The start never moves past the launch scene.
            Assert.Equal("AppLaunchScene", Scene());
        }
        finally { own.Stop(); }
    }
}
