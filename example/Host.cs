// The start. It does the host's part of a Unity player and no more: builds in code what the scene
// and the overlay prefab would hold, runs the frame loop, and turns the commands typed on standard
// input, one a line, into clicks and calls (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MrGrpcStreamView;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Assembles in code the GameObject trees for the stream viewer and the alert overlay, then drives
/// them from console input. Main starts a background thread that queues input lines. The main
/// thread calls Engine.Frame about every 15 ms and takes at most one queued line per pass, and only
/// after any wait it was given has run out. Execute handles each line in one of three ways: it
/// simulates a click or text entry on an active object looked up by name, it calls the overlay
/// panel directly, or it prints the active hierarchy, the status log or resized pixels to Out.
/// Lookups walk active roots depth-first, so nothing under an inactive parent is reachable. Build
/// must run first, since it sets View and registers the overlay template.
/// </summary>
public static class Host
{
    /// <summary>
    /// Sentinel that Execute returns to end Main's loop; since a wait command returns its parsed
    /// number, "wait -1" also ends it.
    /// </summary>
    public const double Quit = -1;

    /// <summary>Where commands and callbacks print.</summary>
    public static TextWriter Out = Console.Out;

    /// <summary>
    /// The viewer that Build creates; Show prints its status log only while this is set.
    /// </summary>
    public static GrpcStreamView View;

    public static void Main()
    {
        Build();
        // Filled by the reader thread and drained by the frame loop, so a blocking console read
        // never stalls frames.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // IsCompleted turns true only after this call and once every queued line has been
            // taken, so the loop still runs the last commands and waits before exiting.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Engine time before which no command is taken while frames keep running; "wait 0.5" at
        // Now 2.0 sets it to 2.5.
        double waitUntil = 0;
        while (true)
        {
            Engine.Frame();
            // At most one command per frame, and only once the previous wait has elapsed.
            if (Engine.Now >= waitUntil && lines.TryTake(out string command))
            {
                double wait = Execute(command);
                if (wait == Quit)
                {
                    break;
                }
                waitUntil = Engine.Now + wait;
            }
            else if (Engine.Now >= waitUntil && lines.IsCompleted)
            {
                break;
            }
            // Paces the loop at roughly one pass per 15 ms of wall time.
            Thread.Sleep(15);
        }
    }

    /// <summary>Runs one command; returns the seconds to run frames before the next, or Quit.</summary>
    public static double Execute(string line)
    {
        // Splits off the command word, and the rest is split on '|' into fields, so "alert
        // Title|Body|OK" gives three fields and a field may hold spaces; an empty line falls to
        // the unknown-command branch.
        string[] words = line.Trim().Split(' ', 2);
        string[] f = words.Length > 1 ? words[1].Split('|') : new string[0];
        try
        {
            switch (words[0])
            {
                case "click":
                    Click(f[0]);
                    break;
                case "type":
                    Target(f[0]).GetComponent<TMP_InputField>().text = f[1];
                    break;
                case "show":
                    Show();
                    break;
                case "wait":
                    // Only wait returns a nonzero delay; every other command returns 0 so the next
                    // line can run on the next frame.
                    return double.Parse(f[0], CultureInfo.InvariantCulture);
                case "quit":
                    return Quit;
                case "alert":
                    RenretoUIPanel.Instance.ShowAlertWithSingleButton(f[0], f[1], f[2], Callback("alert"));
                    break;
                case "confirm":
                    RenretoUIPanel.Instance.ShowConfirmDialogueWithTwoButtons(f[0], f[1], f[2], f[3], Callback("confirm"));
                    break;
                case "toast":
                    // A number in the second field is taken as seconds and goes straight to the
                    // toast component; otherwise the field must name a TOAST_LENGTH value and goes
                    // through the panel.
                    if (float.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        RenretoUIPanel.Instance.toast.ShowToast(f[0], seconds);
                    }
                    else
                    {
                        RenretoUIPanel.Instance.ShowToast(f[0], Enum.Parse<RenretoUIToast.TOAST_LENGTH>(f[1]));
                    }
                    break;
                case "loading":
                    RenretoUIPanel.Instance.ShowLoading();
                    break;
                case "neterror":
                    RenretoUIPanel.Instance.ShowNetworkError(Callback("neterror"));
                    break;
                case "hideloading":
                    RenretoUIPanel.Instance.HideLoadingPanel();
                    break;
                case "hideneterror":
                    RenretoUIPanel.Instance.HideNetworkErrorPanel();
                    break;
                case "clear":
                    RenretoUIPanel.Instance.Clear();
                    break;
                case "notice":
                    RenretoUIPanel.Instance.simpleAlert.ShowAlertNotice(f[0]);
                    break;
                case "hidenotice":
                    RenretoUIPanel.Instance.simpleAlert.HideAlertNotice();
                    break;
                case "resize":
                    // Fields are the image file path, target width, target height and a filter
                    // mode name.
                    Resize(f[0], float.Parse(f[1]), float.Parse(f[2]), Enum.Parse<TextureUtil.ImageFilterMode>(f[3]));
                    break;
                default:
                    Out.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is IOException || e is NullReferenceException)
        {
            // Only these exception kinds are reported and swallowed: missing fields, bad numbers
            // or enum names, unknown object names, unreadable files and absent components; any
            // other exception propagates out of Main.
            Out.WriteLine($"error: {e.Message} ({line})");
        }
        return 0;
    }

    /// <summary>
    /// Builds a callback that prints the command it came from and the string it receives, so
    /// results appear on Out in order with other output.
    /// </summary>
    private static Action<string> Callback(string name)
    {
        return result => Out.WriteLine($"{name} callback: {result}");
    }

    /// <summary>The newest active object of that name.</summary>
    public static GameObject Find(string name)
    {
        // Active yields in depth-first pre-order, so with duplicate names the last match wins: a
        // later root over an earlier one, or a later or deeper child over its earlier relative.
        return Active(Engine.Roots).LastOrDefault(o => o.name == name);
    }

    private static IEnumerable<GameObject> Active(IEnumerable<GameObject> objects)
    {
        // An object whose activeSelf is false is skipped along with its whole subtree, so nothing
        // under an inactive holder is ever found or shown.
        foreach (GameObject o in objects.Where(o => o.activeSelf))
        {
            yield return o;
            var children = Enumerable.Range(0, o.transform.childCount).Select(i => o.transform.GetChild(i).gameObject);
            // ToList takes the child set at this point, before any child is yielded.
            foreach (GameObject child in Active(children.ToList()))
            {
                yield return child;
            }
        }
    }

    private static GameObject Target(string name)
    {
        // Turns a failed lookup into an ArgumentException, which Execute prints as an error line.
        return Find(name) ?? throw new ArgumentException("nothing active is named " + name);
    }

    private static void Click(string name)
    {
        GameObject target = Target(name);
        // A Button is clicked through its onClick event, so only its listeners run; other objects
        // need a pointer-click handler, and an object with neither makes the call fail so that
        // Execute reports it.
        if (target.GetComponent<Button>() != null)
        {
            target.GetComponent<Button>().onClick.Invoke();
        }
        else
        {
            target.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
        }
    }

    private static void Show()
    {
        foreach (GameObject o in Active(Engine.Roots))
        {
            int depth = 0;
            // Depth is the number of ancestors, giving two spaces of indent each.
            for (Transform t = o.transform.parent; t != null; t = t.parent)
            {
                depth++;
            }
            string line = new string(' ', depth * 2) + o.name;
            // Placement is printed only if the object was moved or scaled in x; the output gives
            // world position but local scale.
            if (!o.transform.localPosition.Equals(default(Vector3)) || o.transform.localScale.x != 1f)
            {
                line += $" at {o.transform.position} scale {o.transform.localScale}";
            }
            // Each component kind present appends its own tag, so one object can carry several.
            line += o.GetComponent<Button>() != null ? " [button]" : "";
            line += o.GetComponent<TMP_Text>() is TMP_Text text ? $" \"{text.text}\"{Tint(text.color)}" : "";
            line += o.GetComponent<TMP_InputField>() is TMP_InputField input ? $" [input \"{input.text}\"]" : "";
            line += o.GetComponent<Image>() is Image image ? $" [sprite {image.sprite?.name ?? "none"}{Tint(image.color)}]" : "";
            if (o.GetComponent<RawImage>() is RawImage raw)
            {
                line += raw.texture == null ? " [no texture" : $" [texture {raw.texture.width}x{raw.texture.height}";
                line += Tint(raw.color) + "]";
            }
            Out.WriteLine(line);
        }
        if (View != null)
        {
            Out.WriteLine("status log:");
            foreach (StatusModel row in View.statusLogItemContainer.GetData())
            {
                // MessageType indexes this array: 0 is ERROR, 1 WARNING, 2 INFO.
                string type = new[] { "ERROR", "WARNING", "INFO" }[row.MessageType];
                Out.WriteLine($"  {type} {row.Message}");
            }
        }
    }

    private static string Tint(Color color)
    {
        // White is left out so that only tinted graphics show a color.
        return color.Equals(Color.white) ? "" : " " + color;
    }

    private static void Resize(string path, float width, float height, TextureUtil.ImageFilterMode mode)
    {
        // Decodes the file into a sprite; a null result means the bytes were not an image, which
        // is reported without throwing.
        Sprite sprite = TextureUtil.GetSpriteFromByte(File.ReadAllBytes(path));
        if (sprite == null)
        {
            Out.WriteLine("error: not an image: " + path);
            return;
        }
        Texture2D result = TextureUtil.ResizeTexture(sprite.texture, mode, width, height);
        Out.WriteLine($"{sprite.texture.width}x{sprite.texture.height} -> {result.width}x{result.height} ({mode}), RGBA rows from the bottom:");
        // GetPixels lays rows out from the bottom up, width pixels each, so row y starts at index
        // y * width; a 3x2 result prints two lines of three pixels.
        Color[] pixels = result.GetPixels();
        for (int y = 0; y < result.height; y++)
        {
            var row = pixels.Skip(y * result.width).Take(result.width);
            Out.WriteLine(string.Join(" ", row.Select(c => $"{Byte(c.r)}{Byte(c.g)}{Byte(c.b)}{Byte(c.a)}")));
        }
    }

    private static string Byte(float value)
    {
        // Scales a 0..1 channel to 0..255 and prints two hex digits; 0.5 gives 127.5, Math.Round
        // takes that to the even 128, printed as 80, so pixel (1, 0.5, 0, 1) prints FF8000FF.
        return ((int)Math.Round(value * 255)).ToString("X2");
    }

    //==================================================================================================
    // The scene: what the scene file and the prefabs would hold.

    /// <summary>Builds the viewer's scene and registers the overlay prefab; Awake runs at the next frame.</summary>
    public static GrpcStreamView Build()
    {
        // Registers the overlay template before any viewer object exists.
        BuildOverlayPrefab();
        Add<UnityMainThreadDispatcher>("UnityMainThreadDispatcher", null);

        GameObject canvas = Make("Canvas", null);
        GameObject screens = Make("screens", canvas);
        GameObject front = Make("frontParentOf4Screen", canvas);
        GameObject fullScreen = Make("fullScreenObject", canvas);
        GameObject origin = Make("originTrans", screens);
        GameObject screen = Make("GrpcStreamView", screens);
        // Every field the viewer reads is assigned below in code.
        GrpcStreamView view = screen.AddComponent<GrpcStreamView>();
        View = view;
        view.fullScreenObject = fullScreen;
        view.originTrans = origin.transform;
        view.frontParentOf4Screen = front.transform;
        view.streamImage = Add<RawImage>("streamImage", screen);
        view.txtStatus = Text("txtStatus", screen, "");
        view.fpsTxt = Text("fpsTxt", screen, "0");
        view.carDetectedIcon = Add<Image>("carDetectedIcon", screen).gameObject;
        view.carDetectedIcon.GetComponent<Image>().sprite = Placeholder("car");
        view.simpleAlert = BuildSimpleAlert(screen);

        view.fullSizeIconSprites_Up = Placeholder("fullSizeUp");
        view.fullSizeIconSprites_Down = Placeholder("fullSizeDown");
        // Clicking calls the viewer's ScreenSizeBtnClicked; its Image starts on the Up sprite.
        Button fullSizeBtn = AddButton("fullSizeBtn", screen, "", view.ScreenSizeBtnClicked);
        view.fullSizeBtnSprite = fullSizeBtn.gameObject.AddComponent<Image>();
        view.fullSizeBtnSprite.sprite = view.fullSizeIconSprites_Up;

        GameObject inputs = Make("connectionInputs", screen);
        view.connectionInputs = inputs;
        view.inputHost = Add<TMP_InputField>("inputHost", inputs);
        view.inputPort = Add<TMP_InputField>("inputPort", inputs);
        AddButton("btnConnect", inputs, "Connect", view.StartStream);
        AddButton("btnHosts", inputs, "Hosts", view.ShowConectionInfoScrollView);
        // The host list starts hidden, so Find cannot reach txtHosts until something activates it.
        GameObject hostList = Make("hostList", inputs, false);
        view.connectionInfoScrollView = hostList.AddComponent<ConnetionInfoPool>();
        view.connectionInfoScrollView.txtHosts = Text("txtHosts", hostList, "");

        GameObject menu = Make("menu", screen, false);
        // The menu button toggles the hidden menu itself; ScreenMenuButton is also given the same
        // menu.
        Button menuBtn = AddButton("btnMenu", screen, "Menu", () => menu.SetActive(!menu.activeSelf));
        view.screenMenuBtn = menuBtn.gameObject.AddComponent<ScreenMenuButton>();
        view.screenMenuBtn.menu = menu;
        AddButton("btnStart", menu, "Start", view.StartBtnClicked);
        AddButton("btnStop", menu, "Stop", view.StopBtnClicked);
        AddButton("btnReset", menu, "Reset", view.ResetView);
        AddButton("btnStatus", menu, "Status", view.StatusBtnClicked);
        view.btnCallAPIToggle = AddButton("btnCallAPIToggle", menu, "API", view.APIManualBtnClicked).gameObject;
        view.btnCallAPIToggle.AddComponent<ButtonChildTextMeshProSetter>();
        view.btnCallAPI = AddButton("btnCallAPI", screen, "Call API", view.CallAPI).gameObject;

        // The status panel starts hidden, but Show prints the log from the container's data
        // regardless.
        view.statusObj = Make("statusObj", screen, false);
        AddButton("btnStatusClose", view.statusObj, "Close", view.StatusCloseBtnClicked);
        AddButton("btnClearStatus", view.statusObj, "Clear", view.ClearStatusBtnClicked);
        view.statusLogItemContainer = Add<MosScrollVeiwItemContainer>("statusLog", view.statusObj);
        var scrollView = view.statusLogItemContainer.gameObject.AddComponent<Mosframe.DynamicScrollView>();
        Item_Status item = Add<Item_Status>("Item_Status", view.statusLogItemContainer.gameObject);
        // The row template is kept inactive, so Find and Show skip it; it is wired to the
        // container, its text and icon, and one sprite and color per message type.
        item.gameObject.SetActive(false);
        scrollView.itemPrototype = (RectTransform)item.transform;
        item.itemContainer = view.statusLogItemContainer;
        item.txtMessage = Text("txtMessage", item.gameObject, "");
        item.icon = Add<Image>("icon", item.gameObject);
        item.iconSprError = Placeholder("error");
        item.iconSprWarning = Placeholder("warning");
        item.iconSprInfo = Placeholder("info");
        item.colorError = new Color(1f, 0.3f, 0.3f);
        item.colorWarning = new Color(1f, 0.8f, 0.2f);
        item.colorInfo = new Color(0.6f, 0.8f, 1f);

        // One of four screens: a quarter of the full screen, at the top left.
        foreach (GameObject o in new[] { origin, screen })
        {
            // Origin and screen get the same placement, (-480, 270) at half scale, so Show prints
            // the position for both.
            o.transform.localPosition = new Vector3(-480f, 270f, 0f);
            o.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        }
        return view;
    }

    /// <summary>The overlay prefab, kept under an inactive holder as a prefab asset would be.</summary>
    private static void BuildOverlayPrefab()
    {
        // The holder is inactive and has no parent, so the whole overlay tree stays out of Active
        // and thus out of Find and Show.
        GameObject holder = Make("Prefabs", null, false);
        GameObject canvas = Make("RenretoUiCanvas", holder);
        RenretoUIPanel panel = canvas.AddComponent<RenretoUIPanel>();
        panel.loadingPanel = Make("loadingPanel", canvas);
        Text("txtLoading", panel.loadingPanel, "Loading");
        panel.networkErrorPanel = Make("networkErrorPanel", canvas);
        Text("txtNetworkError", panel.networkErrorPanel, "Network error");
        // Retry and Exit are created with no listener here.
        panel.networkErrorRetryBtn = AddButton("networkErrorRetryBtn", panel.networkErrorPanel, "Retry", null);
        panel.networkErrorExitBtn = AddButton("networkErrorExitBtn", panel.networkErrorPanel, "Exit", null);
        panel.simpleAlert = BuildSimpleAlert(canvas);

        panel.toast = Add<RenretoUIToast>("toast", canvas);
        // The toast object serves as its own parent; toastPanel is a hidden child carrying
        // SimpleToast and its text.
        panel.toast.toastParent = panel.toast.gameObject;
        panel.toast.toastPanel = Make("toastPanel", panel.toast.gameObject, false);
        panel.toast.toastPanel.AddComponent<SimpleToast>().txt = Text("txt", panel.toast.toastPanel, "");
        // Registered under this path with the canvas as root, not the holder.
        Resources.Add("Prefabs/RenretoUiCanvas", canvas);
    }

    /// <summary>A SimpleAlert with its notice, its dialog parent and its two dialog templates.</summary>
    private static SimpleAlert BuildSimpleAlert(GameObject parent)
    {
        SimpleAlert alert = Add<SimpleAlert>("simpleAlert", parent);
        // Dialog templates sit under an inactive holder, while the notice and alertParent are
        // active children of the alert.
        GameObject templates = Make("templates", alert.gameObject, false);

        var one = Add<SimpleAlertWithCallbackOneBtn>("alertWithOneBtn", templates);
        one.simpleAlert = alert;
        one.txtTitle = Text("txtTitle", one.gameObject, "");
        one.txtMessage = Text("txtMessage", one.gameObject, "");
        one.btnConfirm = AddButton("btnConfirm", one.gameObject, "OK", null);
        one.txtBtnConfirm = Label(one.btnConfirm);
        alert.alertWithOneBtnObj = one.gameObject;

        var two = Add<SimpleAlertWithCallbackTwoBtn>("alertWithTwoBtn", templates);
        two.simpleAlert = alert;
        two.txtTitle = Text("txtTitle", two.gameObject, "");
        two.txtMessage = Text("txtMessage", two.gameObject, "");
        two.btnOk = AddButton("btnOk", two.gameObject, "OK", null);
        two.btnCancel = AddButton("btnCancel", two.gameObject, "Cancel", null);
        two.txtBtnOk = Label(two.btnOk);
        two.txtBtnCancel = Label(two.btnCancel);
        alert.alertWithTwoBtnObj = two.gameObject;

        var notice = Add<SimpleAlertWithCallbackNotice>("alertNotice", alert.gameObject);
        notice.simpleAlert = alert;
        notice.txtMessage = Text("txtMessage", notice.gameObject, "");
        alert.alertNotice = notice.gameObject;
        alert.alertParent = Make("alertParent", alert.gameObject);
        return alert;
    }

    private static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var o = new GameObject(name);
        // A null parent goes through the null-conditional and leaves the object at the root.
        o.transform.SetParent(parent?.transform);
        if (!active)
        {
            o.SetActive(false);
        }
        return o;
    }

    private static T Add<T>(string name, GameObject parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string text)
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>A button whose first child is its label.</summary>
    private static Button AddButton(string name, GameObject parent, string label, Action onClick)
    {
        Button button = Add<Button>(name, parent);
        // The label is created first, so it is child 0, which Label relies on.
        Text("label", button.gameObject, label);
        // A null onClick leaves the button without listeners here.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static TextMeshProUGUI Label(Button button)
    {
        return button.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
    }

    /// <summary>Blank art in place of the missing sprites.</summary>
    private static Sprite Placeholder(string name)
    {
        // A 1x1 texture with a centered pivot at 100 pixels per unit; only the name tells one from
        // another, and Show prints that name.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }
}
