/*
 * Runs the stream viewer scene end to end against StandInServers. The servers serve frames from a
 * per-test temporary copy of data/frames, on ports found free on the loopback address. The viewer
 * reaches the plate service through the detecturl preference. Tests connect through the on-screen
 * inputs, poll with Until, and check the log file, the status rows and the screen state. Some
 * tests add or delete files in the frames folder to change what the servers return.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MrGrpcStreamView;
using UnityEngine;
using Xunit;

/// <summary>The viewer against the stand-in servers, started on free localhost ports.</summary>
public class ViewerTests : SceneTest
{
    /// <summary>
    /// Each test instance gets its own directory, so tests can delete or add frame files without
    /// affecting other tests.
    /// </summary>
    private readonly string frames = Directory.CreateTempSubdirectory().FullName;
    private readonly int boxPort = FreePort();
    private readonly StandInServers servers;

    public ViewerTests()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "frames")))
        {
            File.Copy(file, Path.Combine(frames, Path.GetFileName(file)));
        }
        int platePort = FreePort();
        servers = new StandInServers(frames, boxPort, platePort);
        // The viewer finds the plate service through this preference rather than through the host
        // and port inputs.
        PlayerPrefs.SetString("detecturl", $"http://localhost:{platePort}/detect");
    }

    public override void Dispose()
    {
        // Base disposal runs first, and the servers are stopped afterwards.
        base.Dispose();
        servers.Dispose();
    }

    private static int FreePort()
    {
        // Port 0 asks the system for any free port. The listener is stopped at once, so the
        // returned port is left unbound for a server to take, or stays closed to simulate an
        // unreachable box.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void Connect(int port)
    {
        // Clicking the screen opens the connection inputs, so the clicks and typing must come in
        // this order.
        Do("click GrpcStreamView", "type inputHost|localhost", $"type inputPort|{port}", "click btnConnect");
    }

    /// <summary>Every status row so far, as Logger keeps them.</summary>
    private string Log()
    {
        string path = Path.Combine(dataPath, "log.txt");
        // Returns an empty string until the first row is written, so Contains checks fail instead
        // of throwing.
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    private int Count(string text)
    {
        // Splitting on the text gives one more piece than there are matches. For example, "a X b
        // X" split on "X" gives three pieces, so the count is 2.
        return Log().Split(text).Length - 1;
    }

    private string[] Rows()
    {
        return view.statusLogItemContainer.GetData().Select(row => row.Message).ToArray();
    }

    private bool Streaming()
    {
        // Streaming is detected by the FPS label; a stop sets it to "0".
        return view.fpsTxt.text.StartsWith("FPS");
    }

    [Fact]
    public void StartShowsFramesAndKeepsTheConnectionForTheNextStart()
    {
        Connect(boxPort);
        Assert.True(view.simpleAlert.alertNotice.activeSelf);
        Assert.Equal("영상준비중입니다.", TextOf(view.simpleAlert.alertNotice, "txtMessage"));
        Assert.True(Until(Streaming));
        // The reported size must be one of the frame sizes in the copied folder.
        Assert.Matches("SIZE (4 4|8 6|16 8)$", view.fpsTxt.text);
        Assert.NotNull(view.streamImage.texture);
        Assert.False(view.simpleAlert.alertNotice.activeSelf);

        // Reloading the scene checks that the host and port were kept for the next start.
        UnloadScene();
        StartScene();
        Assert.Equal("localhost", view.inputHost.text);
        Assert.Equal(boxPort.ToString(), view.inputPort.text);
        view.connectionInfoScrollView.SaveHost("localhost");
        Do("click GrpcStreamView", "click btnHosts");
        Assert.Equal("localhost", TextOf(view.connectionInputs, "hostList"));
    }

    [Fact]
    public void UnreachableBoxIsRetriedThenGivenUp()
    {
        Connect(FreePort());
        // The notice ends with the retry counter. After the fifth retry the viewer gives up, hides
        // the notice, dims the screen and leaves no texture.
        Assert.True(Until(() => TextOf(view.simpleAlert.alertNotice, "txtMessage").EndsWith("재시도 : 1"), 5));
        Assert.True(Until(() => !view.simpleAlert.alertNotice.activeSelf, 25));
        Assert.Contains("Retry : 5", Log());
        Assert.Contains("Retry Failed", Log());
        Assert.Equal(53 / 255f, view.streamImage.color.r, 3);
        Assert.Null(view.streamImage.texture);
    }

    [Fact]
    public void EmptyHostOrPortLogsAnErrorAndStartsNothing()
    {
        // An empty host and then an empty port each produce one error row.
        Do("click GrpcStreamView", "type inputHost|", "click btnConnect", "type inputHost|localhost", "type inputPort|", "click btnConnect");
        Assert.Equal(2, view.statusLogItemContainer.GetData().Count(row => row.MessageType == StatusModel.MSG_TYPE_ERROR));
        Assert.Contains("host is not set yet", Rows()[0]);
        Assert.Contains("port is not set yet", Rows()[1]);
        Assert.False(view.simpleAlert.alertNotice.activeSelf);
        // The wait shows that no stream starts late.
        Do("wait 0.5");
        Assert.Null(view.streamImage.texture);
    }

    [Fact]
    public void CarIsSentToThePlateServiceAndTheNextOneAfterFramesWithout()
    {
        Connect(boxPort);
        // A detected car is logged with its plate and image size, and its image is saved under
        // Images, named by the plate.
        Assert.True(Until(() => Log().Contains("차량 진입 인식 - 검출 [plate : 12가3456]")));
        Assert.Contains("차량진입함 => [ImageSize W : 8, H : 6]", Log());
        Assert.True(File.Exists(Path.Combine(dataPath, "Images", "12가3456.png")));

        // After an empty 02.txt is written into the frames folder, the next car must be logged as
        // a failed detection with an error row.
        File.WriteAllText(Path.Combine(frames, "02.txt"), "");
        Assert.True(Until(() => Log().Contains("차량 진입 인식 - 검출 실패")));
        Assert.Contains(view.statusLogItemContainer.GetData(), row => row.MessageType == StatusModel.MSG_TYPE_ERROR);
    }

    [Fact]
    public void CarInEveryFrameIsDetectedOnce()
    {
        // With only the car frame left, the car is present in every frame, and a single entry log
        // shows that detection does not repeat while the car stays.
        File.Delete(Path.Combine(frames, "01.png"));
        File.Delete(Path.Combine(frames, "03.jpg"));
        Connect(boxPort);
        Assert.True(Until(() => Log().Contains("검출 [plate")));
        Do("wait 2");
        Assert.Equal(1, Count("차량진입함"));
    }

    [Fact]
    public void ManualApiModeStopsDetectionAndCallsOnDemand()
    {
        // Manual mode shows the call button and colors the toggle label with the selected color.
        Do("click btnMenu", "click btnCallAPIToggle");
        Assert.True(view.btnCallAPI.activeSelf);
        Assert.Equal(view.colorSelected, view.btnCallAPIToggle.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().color);
        Connect(boxPort);
        Assert.True(Until(Streaming));
        Do("wait 1.5");
        // No automatic detection happens in manual mode, even while streaming.
        Assert.Equal(0, Count("차량진입함"));

        Do("click btnCallAPI");
        Assert.True(Until(() => Log().Contains("차량 진입 인식 - 검출")));
        Do("click btnCallAPIToggle", "wait 0.3");
        Assert.False(view.btnCallAPI.activeSelf);
    }

    [Fact]
    public void StopDimsTheScreenAndNoFrameFollows()
    {
        Connect(boxPort);
        Assert.True(Until(Streaming));
        Do("click btnMenu", "click btnStop");
        // Stopping resets FPS and dims the screen at once, and the wait confirms that no later
        // frame undoes it.
        Assert.Equal("0", view.fpsTxt.text);
        Assert.Equal(53 / 255f, view.streamImage.color.r, 3);
        Do("wait 0.5");
        Assert.Equal("0", view.fpsTxt.text);
        Assert.Contains("영상 수신을 중지하였습니다", Rows().Last());

        Do("click btnReset");
        Assert.False(view.screenMenuBtn.menu.activeSelf);
    }

    [Fact]
    public void StatusLogTogglesCapsClearsAndFollowsRowTypes()
    {
        Do("click btnMenu", "click btnStatus", "click GrpcStreamView", "type inputHost|");
        Assert.True(view.statusObj.activeSelf);
        // Seven connects with an empty host give seven error rows, and the stop adds an info row.
        // The list keeps only six rows, and its first child is not a row, so counting starts at 1.
        for (int i = 0; i < 7; i++)
        {
            Do("click btnConnect");
        }
        Do("click btnStop");
        Transform list = view.statusLogItemContainer.transform;
        var items = Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetComponent<Item_Status>()).ToArray();
        Assert.Equal(6, items.Length);
        Assert.Equal(Rows().Last(), items.Last().txtMessage.text);
        Assert.Contains("영상 수신을 중지하였습니다", items.Last().txtMessage.text);
        Assert.Same(items[0].iconSprInfo, items.Last().icon.sprite);
        Assert.Equal(items[0].colorInfo, items.Last().icon.color);
        Assert.Same(items[0].iconSprError, items[0].icon.sprite);
        Assert.Equal(items[0].colorError, items[0].icon.color);

        // Clearing removes every row and leaves only the first non-row child.
        Do("click btnClearStatus");
        Assert.Empty(Rows());
        Assert.Equal(1, list.childCount);
        Do("click btnStatusClose");
        Assert.False(view.statusObj.activeSelf);
    }

    [Fact]
    public void LogKeepsItsCapAtTheEndItInsertsAt()
    {
        // The cap is six. Inserting at the top drops the bottom row (top0). An index past the
        // count appends at the end and drops the top row (top6).
        MosScrollVeiwItemContainer log = view.statusLogItemContainer;
        for (int i = 0; i < 7; i++)
        {
            log.InsertItem(0, new StatusModel { Message = "top" + i }, false);
        }
        Assert.Equal(new[] { "top6", "top5", "top4", "top3", "top2", "top1" }, Rows());
        log.InsertItem(10000, new StatusModel { Message = "end" }, false);
        Assert.Equal(new[] { "top5", "top4", "top3", "top2", "top1", "end" }, Rows());
    }

    [Fact]
    public void ScreenClickTogglesInputsOrFullScreen()
    {
        // A second screen click hides both the inputs and the host list.
        Do("click GrpcStreamView", "click btnHosts");
        Assert.True(view.connectionInfoScrollView.gameObject.activeSelf);
        Do("click GrpcStreamView");
        Assert.False(view.connectionInputs.activeSelf);
        Assert.False(view.connectionInfoScrollView.gameObject.activeSelf);

        // The screen's original parent is kept so its return can be checked.
        Transform screen = view.transform;
        Transform home = screen.parent;
        Connect(boxPort);
        Assert.True(Until(Streaming));
        // While streaming, a click moves the screen full size under frontParentOf4Screen at x 0
        // and scale 1, with the Down icon. The wait gives the move time to finish.
        Do("click GrpcStreamView", "wait 0.5");
        Assert.Same(view.frontParentOf4Screen, screen.parent);
        Assert.Equal(0f, screen.position.x, 2);
        Assert.Equal(1f, screen.localScale.x, 2);
        Assert.Same(view.fullSizeIconSprites_Down, view.fullSizeBtnSprite.sprite);

        // A second click restores the original parent, position and half scale, with the Up icon.
        Do("click GrpcStreamView", "wait 0.5");
        Assert.Same(home, screen.parent);
        Assert.Equal(view.originTrans.position.x, screen.position.x, 2);
        Assert.Equal(0.5f, screen.localScale.x, 2);
        Assert.Same(view.fullSizeIconSprites_Up, view.fullSizeBtnSprite.sprite);
    }
}
