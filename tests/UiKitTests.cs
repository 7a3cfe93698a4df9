/*
 * Checks the overlay UI kit through the shared scene harness: alerts, confirms, the notice, the
 * loading and network-error panels, toasts and image resizing. Each test drives the UI with
 * command strings passed to Do. It then checks the text in named children, the active flags and
 * the answers the buttons record through Callbacks. The alert pool is private, so its size is read
 * by reflection to confirm that closed dialogs leave it.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class UiKitTests : SceneTest
{
    private static int PoolCount()
    {
        // The pool is a private instance field of SimpleAlert on the singleton panel, so it is
        // read by reflection. It is cast to IList so its size can be read without knowing the
        // element type.
        var pool = (IList)typeof(SimpleAlert).GetField("alertPool", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(RenretoUIPanel.Instance.simpleAlert);
        return pool.Count;
    }

    [Fact]
    public void OneButtonAlertShowsThenCallsBackAndIsDestroyed()
    {
        // The title segment before the first bar is empty, so the dialog is expected to show its
        // default title.
        Do("alert |차량을 확인하세요|확인");
        GameObject dialog = Host.Find("alertWithOneBtn");
        Assert.Equal("알림", TextOf(dialog, "txtTitle"));
        Assert.Equal("차량을 확인하세요", TextOf(dialog, "txtMessage"));
        Assert.Equal("확인", TextOf(dialog, "btnConfirm"));

        Do("click btnConfirm");
        Assert.Equal(new[] { "alert callback: 확인" }, Callbacks());
        // Unity's overloaded == reports a destroyed object as null while the C# reference still
        // exists, so Assert.Null would not detect the destruction.
        Assert.True(dialog == null);
        Assert.Equal(0, PoolCount());
    }

    [Fact]
    public void ConfirmCallsBackWithTheLabelOfEachButtonThenCloses()
    {
        // The first confirm is answered with OK and the second is left open, so each button's
        // label is recorded once, in click order.
        Do("confirm 종료|끝낼까요?|예|아니오", "click btnOk", "confirm 종료|끝낼까요?|예|아니오");
        Assert.Equal("종료", TextOf(Host.Find("alertWithTwoBtn"), "txtTitle"));
        Do("click btnCancel");
        Assert.Equal(new[] { "confirm callback: 예", "confirm callback: 아니오" }, Callbacks());
        Assert.Null(Host.Find("alertWithTwoBtn"));
    }

    [Fact]
    public void NoticeTextIsReplacedBySecondCallThenHidden()
    {
        Do("notice 연결중");
        GameObject notice = RenretoUIPanel.Instance.simpleAlert.alertNotice;
        Assert.True(notice.activeSelf);
        Do("notice 재시도");
        Assert.Equal("재시도", TextOf(notice, "txtMessage"));
        Do("hidenotice");
        Assert.False(notice.activeSelf);
    }

    [Fact]
    public void OverlayIsMadeOnFirstUseAndKeepsItsPriorities()
    {
        // No canvas clone exists before the first command, so the overlay must be created on
        // demand.
        Assert.Null(Host.Find("RenretoUiCanvas(Clone)"));
        Do("loading");
        RenretoUIPanel panel = RenretoUIPanel.Instance;
        Assert.NotNull(Host.Find("RenretoUiCanvas(Clone)"));
        Assert.True(panel.loadingPanel.activeSelf);
        Assert.False(panel.networkErrorPanel.activeSelf);

        // Loading is requested while the network error is showing and must stay hidden, so the
        // error panel has priority.
        Do("neterror", "loading");
        Assert.False(panel.loadingPanel.activeSelf);
        Assert.True(panel.networkErrorPanel.activeSelf);
        Do("click networkErrorRetryBtn", "click networkErrorExitBtn");
        Assert.Equal(new[] { "neterror callback: retry", "neterror callback: exit" }, Callbacks());

        Do("hideneterror");
        Assert.False(panel.networkErrorPanel.activeSelf);
        Do("loading", "hideloading");
        Assert.False(panel.loadingPanel.activeSelf);

        // Hiding the panel or showing it again leaves only the newest pair of listeners to answer.
        Do("neterror", "hideloading", "neterror", "click networkErrorRetryBtn");
        // Two answers were recorded earlier, so a total of three means only one listener fired
        // even though the panel was shown twice.
        Assert.Equal(3, Callbacks().Length);
        Do("hideneterror", "neterror", "click networkErrorRetryBtn");
        Assert.Equal(4, Callbacks().Length);

        // Clear must destroy open dialogs, hide the error panel and empty the pool, while the same
        // singleton stays in place.
        Do("alert 제목|내용|확인", "confirm 제목|내용|예|아니오", "clear");
        Assert.Null(Host.Find("alertWithOneBtn"));
        Assert.Null(Host.Find("alertWithTwoBtn"));
        Assert.False(panel.networkErrorPanel.activeSelf);
        Assert.Equal(0, PoolCount());
        Assert.Same(panel, RenretoUIPanel.Instance);
    }

    [Fact]
    public void ToastsAreClonesThatDestroyThemselvesAfterTheirTime()
    {
        // Toasts are named by creation index: the first uses the SHORT preset and the second lasts
        // 0.5 seconds.
        Do("toast 저장됨|SHORT", "toast 잠깐|0.5");
        Assert.Equal("저장됨", TextOf(Host.Find("toastObject 0"), "txt"));
        Assert.Equal("잠깐", TextOf(Host.Find("toastObject 1"), "txt"));
        // After 1 second only the 0.5-second toast is gone. By 2.8 seconds in total the SHORT
        // toast is gone too, so SHORT lies between those times.
        Do("wait 1");
        Assert.NotNull(Host.Find("toastObject 0"));
        Assert.Null(Host.Find("toastObject 1"));
        Do("wait 1.8");
        Assert.Null(Host.Find("toastObject 0"));
    }

    /// <summary>
    /// Arguments are file|width|height|mode, with the mode names spelled as the resizer reads them.
    /// The pixels are expected RGBA hex values from the output.
    /// </summary>
    [Theory]
    [InlineData("01.png|3|3|Nearest", "4x4 -> 3x3", "00B464FF 3CB464FF B4B464FF")]
    [InlineData("01.png|3|3|Biliner", "4x4 -> 3x3", "00B464FF 50B464FF A0B464FF")]
    [InlineData("01.png|2|2|Average", "4x4 -> 2x2", "005A64FF 5A5A64FF")]
    [InlineData("03.jpg|4|2|Nearest", "16x8 -> 4x2", "1F1EDCFF 1F1EDCFF 1F1EDCFF 1F1EDCFF")]
    [InlineData("01.png|8|8|Nearest", "4x4 -> 8x8", "780064FF 780064FF B40064FF B40064FF")]
    [InlineData("01.png|8|8|Biliner", "4x4 -> 8x8", "780064FF 960064FF B40064FF B40064FF")]
    public void ResizeReadsTheImageAndScalesItByMode(string arguments, string sizes, string pixels)
    {
        Do("resize " + Path.Combine(System.AppContext.BaseDirectory, "data", "frames", arguments));
        // The first output line must start with the source and target sizes. The pixel row may
        // appear anywhere in the output.
        string[] lines = output.ToString().Split('\n');
        Assert.StartsWith(sizes, lines[0]);
        Assert.Contains(pixels, string.Join("\n", lines));
    }
}
