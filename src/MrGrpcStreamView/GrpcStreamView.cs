/*
 * Shows one video channel in a Unity RawImage, fetching it frame by frame over gRPC, and passes
 * frames the server flags as containing a car to a plate-detection job. StartStream reads host and
 * port from the input fields, saves them and starts the StartStreaming coroutine. That coroutine
 * probes the server on a worker thread with retries, then repeats GrpcStreamProcedure as a
 * background coroutine while canStream stays true. Detection results come back on a worker thread
 * and are moved to the main thread. DoWithPlateInfoMakeDelay then logs them, saves images and
 * reopens detection through canGetDetectedOfDelay. Clicks toggle an animated full-screen mode or
 * the connection inputs, and status lines go both to a scroll list and to a log file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CielaSpike;
using DG.Tweening;
using Grpc.Core;
using Rtspstream;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Google.Protobuf;
using TMPro;
using Task = System.Threading.Tasks.Task;

namespace MrGrpcStreamView
{
    public class GrpcStreamView : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Sent as Channel in every AuthToken this view builds, both for the readiness probe and
        /// for each frame request.
        /// </summary>
        public int CHANNEL = 1;

        //==============================================================================================================

        private const int MAX_RETRY_CONNECT_COUNT = 5;
        /// <summary>
        /// Length in seconds of the DOTween move and scale used for both growing to full screen and
        /// shrinking back.
        /// </summary>
        private const float SCREEN_ANIM_DURATION = 0.3f;

        private const string LOCALHOST = "localhost";

        private const float DELAY_DETECT_FAILED = 2f;
        private const float DELAY_DETECT_SUCCEED = 10f;
        /// <summary>
        /// Wait after a detection result list with entries before canGetDetectedOfDelay is set back
        /// to true.
        /// </summary>
        private const float DELAY_DETECT_NORMAL = 0.5f;

        private const int MAX_STATUS_LOG_COUNT = 50;

        //==============================================================================================================
        [Space]
        public Sprite fullSizeIconSprites_Up;
        [Space]
        public Sprite fullSizeIconSprites_Down;
        public Image fullSizeBtnSprite;

        [Space]
        public RawImage streamImage;

        [Space]
        public GameObject statusObj;
        public MosScrollVeiwItemContainer statusLogItemContainer;
        [Space]
        public TMP_Text txtStatus;
        public TMP_Text fpsTxt;
        private List<string> statusStringList = new List<string>();

        [Space]
        public GameObject fullScreenObject;
        [Space]
        public Transform originTrans;
        /// <summary>
        /// While full screen, the view is reparented under this transform; originParent is restored
        /// once the shrink animation completes.
        /// </summary>
        public Transform frontParentOf4Screen;

        public SimpleAlert simpleAlert;


        //==============================================================================================================
        [SerializeField]
        public string HOST = LOCALHOST;
        /// <summary>
        /// HOST and PORT are only overwritten by StartStream; Start puts the saved values into the
        /// input fields, not into these fields.
        /// </summary>
        [SerializeField]
        public int PORT = 1004;
        [Tooltip("Value for WaitForSecond")]
        [Range(0.1f, 1f)]
        public float FRAME_RATE_SEC = 0.1f;

        public GameObject carDetectedIcon;
        public GameObject connectionInputs;
        public TMP_InputField inputHost;
        public TMP_InputField inputPort;

        public bool fullScreenMode;
        /// <summary>
        /// Applied to the toggle's text while manual API mode is on; HideAPICallBtn sets the text
        /// back to white.
        /// </summary>
        public Color colorSelected = new Color(0, 85 / 255f, 182 / 255f); // 0055b6;

        public ConnetionInfoPool connectionInfoScrollView;
        public ScreenMenuButton screenMenuBtn;

        //==============================================================================================================
        private volatile bool canGetDetectedOfDelay = true;

        /// <summary>
        /// Rebuilt by GetClientFromUserInput on each StartStreaming run; channel is the gRPC
        /// channel behind it, which is shut down before a new one is made.
        /// </summary>
        private GrpcStreamClient client;
        private Channel channel;
        private Thread thread;
        private bool canStream = false;
        private Texture2D tex; // for using LoadImage function

        /// <summary>
        /// Handle of the running background GrpcStreamProcedure; StartStream and StopStreaming
        /// cancel it.
        /// </summary>
        private CielaSpike.Task grpcTask;
        /// <summary>
        /// Seconds StartStreaming waits after starting each probe thread: 0.6 for the first try,
        /// then 3 for every retry.
        /// </summary>
        private float CHECK_SERVER_WAITING = 0.6f;

        private WaitForSeconds WFS;
        private Transform originParent;
        private bool isAnimating;
        private bool isShowingScreen;
        /// <summary>
        /// Written by the probe thread and read by the coroutine after its wait, so it crosses
        /// threads.
        /// </summary>
        private volatile bool isStreamReady = false;
        /// <summary>
        /// True while StartStreaming is probing the server; during that time StartStream does not
        /// start another coroutine.
        /// </summary>
        private bool isCheckingServer = false;
        private int retryCount = 0;

        /// <summary>
        /// Captured in Awake so Log can add the object name when called from the probe thread,
        /// where Unity's gameObject.name cannot be read.
        /// </summary>
        private volatile string gameObjectName = nameof(GrpcStreamView);

        /// <summary>
        /// Replaced in full by each detection result on the main thread before
        /// DoWithPlateInfoMakeDelay reads it.
        /// </summary>
        private volatile List<CarDetectedModel> carDetectedList = new List<CarDetectedModel>();

        /// <summary>
        /// Static, so all GrpcStreamView instances share this slot; it holds the entry being
        /// processed by the loop in DoWithPlateInfoMakeDelay.
        /// </summary>
        private static CarDetectedModel carDetectedModel;

        private Coroutine delayCoroutine;
        private Coroutine streamingCoroutine;
        /// <summary>
        /// Millisecond readings of Environment.TickCount taken around one frame request, used for
        /// the FPS text.
        /// </summary>
        private int startSec;
        private int endSec;
        /// <summary>
        /// When true, frames never start detection on their own, and CallAPI is the only way to
        /// start one.
        /// </summary>
        private bool apiCallManually;
        /// <summary>
        /// True once a plate was read; while true, no automatic detection starts. It clears when
        /// the server reports CarDetected below 1 or when new results are processed.
        /// </summary>
        private bool isCarDetected = false;

        // Image sizes
        private int detectWidth = 0;
        private int detectHeight = 0;
        private int streamWidth = 0;
        private int streamHeight = 0;
        private StreamData streamData;
        /// <summary>
        /// Frame that triggered the pending detection; it is saved again under the plate's file
        /// name once a plate is read.
        /// </summary>
        private byte[] currentData;

        public GameObject btnCallAPI;
        public GameObject btnCallAPIToggle;
        //==============================================================================================================


        private void Awake()
        {
            // Cached here on the main thread for later use from the probe thread.
            gameObjectName = gameObject.name;
        }

        void Start()
        {
            // Returning here leaves WFS, originParent and the input fields unset, so the view
            // needs a streamImage to work.
            if (streamImage == null)
            {
                Debug.LogError($"{GetType().Name} Stream iamge is not set");
                return;
            }
            if (statusLogItemContainer == null)
            {
                Debug.LogError($"{GetType().Name} MosScrollViewItemContainer is NULL");
            }

            // Saved values are only shown in the inputs; they take effect when StartStream reads
            // the inputs back.
            string host = SingletonPattern<PlayerPrefsHelper>.Instance.GetString("host", LOCALHOST);
            int port = SingletonPattern<PlayerPrefsHelper>.Instance.GetInt("port", 1004);
            inputHost.text = host;
            inputPort.text = $"{port}";

            WFS = new WaitForSeconds(FRAME_RATE_SEC);

            originParent = transform.parent;
            if (originTrans == null)
            {
                originTrans = gameObject.transform;
            }

            btnCallAPI.SetActive(apiCallManually);
            carDetectedIcon.SetActive(false);
            connectionInputs.SetActive(false);
        }

        IEnumerator StartStreaming()
        {
            Debug.Log($"-- StartStreaming --");
            if (tex == null)
            {
                // A 0x0 texture is enough because LoadImage resizes it to each decoded image.
                tex = new Texture2D(0, 0);
            }

            AddStatusString($"영상 수신 정보 [{HOST} : {PORT}]", StatusModel.MSG_TYPE_INFO);

            // Each start builds a new client and channel from the current HOST and PORT.
            client = GetClientFromUserInput();

            retryCount = 0;
            CHECK_SERVER_WAITING = 0.6f;
            simpleAlert.ShowAlertNotice("영상준비중입니다.");

            while (true)
            {
                isStreamReady = false;
                isCheckingServer = true;
                // The blocking probe runs off the main thread and only sets isStreamReady. The
                // coroutine does not join this thread: it reads the flag after
                // CHECK_SERVER_WAITING, so a slower reply does not count for this round.
                Thread t = new Thread(() =>
                {
                    AuthToken token = new AuthToken()
                    {
                        Token = "check",
                        Channel = CHANNEL,
                        ImageWidth = detectWidth,
                        ImageHeight = detectHeight
                    };

                    CheckData ready = null;
                    Log($"CheckStreamingReady => {token.ToString()}");
                    try
                    {
                        ready = client.GetCheckStreaming(token);
                    }
                    catch (Exception ex)
                    {
                        LogError("CheckStreaming Exception : " + ex.Message);
                    }

                    if (ready != null)
                    {
                        Log($"CheckStreaming Ready result <= {ready.ReadyCheck}");
                        isStreamReady = true;
                        return;
                    }
                    else
                    {
                        LogError($"StartStreaming check streaming NOT ready");
                        return;
                    }
                }); // end Thread

                t.Start();
                // Example with MAX_RETRY_CONNECT_COUNT 5: the first probe waits 0.6 s and five
                // retries wait 3 s each. The sixth failure ends the loop, so giving up takes about
                // 15.6 s and six probes.
                yield return new WaitForSeconds(CHECK_SERVER_WAITING);

                if (isStreamReady)
                {
                    streamImage.color = new Color32(255, 255, 255, 255);
                    simpleAlert.HideAlertNotice();
                    isCheckingServer = false;
                    break;
                }
                else
                {
                    CHECK_SERVER_WAITING = 3;
                    if (retryCount < MAX_RETRY_CONNECT_COUNT)
                    {
                        retryCount++;
                        simpleAlert.ShowAlertNotice($"영상준비중입니다.\n재시도 : {retryCount}");
                        Log($"Retry : {retryCount}");
                    }
                    else
                    {
                        Log("Retry Failed");
                        // Dimmed grey marks that the server never became ready; StopStreaming uses
                        // the same color.
                        streamImage.color = new Color32(53, 53, 53, 225);
                        simpleAlert.HideAlertNotice();
                        isCheckingServer = false;
                        break;
                    }
                }
                // Only reached on the retry path, before the next probe thread is created.
                t.Interrupt();
            }

            // One frame request at a time: each GrpcStreamProcedure runs as a background coroutine
            // and is awaited before the next starts. Setting canStream to false ends the loop
            // after the current frame.
            if (isStreamReady)
            {
                while (canStream)
                {
                    this.StartCoroutineAsync(GrpcStreamProcedure(), out grpcTask);
                    yield return StartCoroutine(grpcTask.Wait());
                }
            }
            yield break;
        }

        /// <summary>
        /// Fetches one frame on a background thread, then moves to the main thread to show it,
        /// possibly start plate detection, and update the FPS text.
        /// </summary>
        IEnumerator GrpcStreamProcedure()
        {
            // A new token text is built from the current time for every request.
            var token = "ct_" + DateTime.Now;
            startSec = Environment.TickCount;
            var authToken = new AuthToken
            {
                Token = token,
                Channel = CHANNEL,
                ImageWidth = streamWidth,
                ImageHeight = streamHeight
            };

            // Blocking gRPC call, made while the coroutine is still on the background thread.
            streamData = client.GetStreaming(authToken);
            if (streamData != null)
            {
                ParseUtil.ParseStringToInt(streamData.Token, -1);
                if (streamData.Image != null
                && streamData.Image.Length > 0)
                {
                    // Texture, UI and GameObject calls below need Unity's main thread.
                    yield return Ninja.JumpToUnity;

                    // ByteString.ToByteArray returns a new array, so data belongs to this frame
                    // alone.
                    byte[] data = streamData.Image.ToByteArray();
                    ImageConversion.LoadImage(tex, data);
                    streamImage.texture = tex;
                    isShowingScreen = true;

                    // Automatic detection starts only if the server flags a car, no plate is
                    // already held, the gate is open and manual mode is off.
                    if (streamData.CarDetected > 0
                    && !isCarDetected
                    && canGetDetectedOfDelay
                    && !apiCallManually)
                    {
                        Debug.Log($"-----------------------");
                        string infoLog = $"차량진입함 => [ImageSize W : {tex.width}, H : {tex.height}]";
                        Debug.Log(infoLog);
                        AddStatusString(infoLog, StatusModel.MSG_TYPE_INFO);

                        // Fire and forget: the result arrives later through OnPlateDetectResult on
                        // a worker thread.
                        _ = Task.Run(async () =>
                        {
                            await DetectPlateJob.Instance.GetCarInfo(data, OnPlateDetectResult);
                        });

                        // Closed right away so the next frames, which likely show the same car, do
                        // not start more detections before this result is handled.
                        canGetDetectedOfDelay = false;
                        carDetectedIcon.SetActive(true);

                        // A separate copy is kept so the frame can be saved later under the
                        // detected plate's name.
                        currentData = new byte[data.Length];
                        data.CopyTo(currentData, 0);
                        var invokeImagePath = SingletonPattern<Logger>.Instance.GetSaveImgInvokeFullPath($"{tex.width}X{tex.height}_invoke.png");
                        Log("Save invoking image : " + invokeImagePath);
                        SingletonPattern<Logger>.Instance.SaveInvokeImage(currentData, invokeImagePath);
                    }
                    // Once the server reports no car, isCarDetected clears and the next arriving
                    // car can trigger detection.
                    if (streamData.CarDetected < 1)
                    {
                        isCarDetected = false;
                    }
                }
                else
                {
                    isShowingScreen = false;
                }

                // Example: a 40 ms round trip gives 1000/40 = 25 FPS; a 10 ms one gives 100, which
                // is capped at 60. If TickCount wraps so endSec is not above startSec, the
                // difference stays 0 and the text is not updated.
                endSec = Environment.TickCount;

                int diffrentSec = 0;
                if (endSec > startSec)
                {
                    diffrentSec = endSec - startSec;
                }

                if (diffrentSec > 0)
                {
                    int fps = 1000 / diffrentSec;
                    if (fps < 0)
                    {
                        fps = 0;
                    }
                    else if (fps > 60)
                    {
                        fps = 60;
                    }
                    fpsTxt.text = $"FPS {fps}  {DateTime.Now}  SIZE {tex.width} {tex.height}";
                }

                // Returns to the background thread, where this frame's coroutine ends.
                yield return Ninja.JumpBack;
            }
            else
            {
                // A null response leaves the last shown frame and isShowingScreen unchanged.
                LogError($"StreamData NULL");
            }
        }

        private void OnPlateDetectResult(List<CarDetectedModel> plateList)
        {
            // Runs on a worker thread: the list is filled and read on the main thread alone.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                // A null or empty result leaves the list empty, which DoWithPlateInfoMakeDelay
                // treats as a failed detection.
                carDetectedList.Clear();
                if (plateList != null
                && plateList.Count > 0)
                {
                    Log($"OnPlateDetectResult DetectedCount <= {plateList.Count}");
                    carDetectedList.AddRange(plateList);
                }
                DoWithPlateInfoMakeDelay();
            });
        }

        /// <summary>
        /// Reports a finished detection and reopens the gate. An empty list reopens it at once;
        /// otherwise it reopens after DELAY_DETECT_NORMAL. isCarDetected ends true if any entry had
        /// a plate.
        /// </summary>
        private void DoWithPlateInfoMakeDelay()
        {
            isCarDetected = false;
            if (delayCoroutine != null)
            {
                // Stops any pending reopen timer so only the one started below can reset the gate.
                StopCoroutine(delayCoroutine);
            }
            if (carDetectedList.Count < 1)
            {
                AddStatusString($"차량 진입 인식 - 검출 실패", StatusModel.MSG_TYPE_ERROR);
                Log($"차량인식실패 - No car detected list");
                ResetStreamable();
                return;
            }

            for (int index = 0; index < carDetectedList.Count; index++)
            {
                // Each entry with a plate is logged, and the saved trigger frame is written again
                // under that plate's file name.
                carDetectedModel = carDetectedList[index];
                Log("Processing dispatched detected data => " + carDetectedModel?.ToString());
                if (carDetectedModel != null)
                {
                    if (!string.IsNullOrEmpty(carDetectedModel.plate))
                    {
                        string infoLog = "차량 진입 인식 - 검출 [plate : " + carDetectedModel.plate + "], [confidence : " + carDetectedModel.confidence + "]";
                        AddStatusString(infoLog, StatusModel.MSG_TYPE_INFO);
                        isCarDetected = true;

                        if (currentData != null && currentData.Length > 0)
                        {
                            // Example: plate "12/34" becomes "12_34.png".
                            var fileName = ToFileName(carDetectedModel.plate) + ".png";
                            var path = SingletonPattern<Logger>.Instance.GetSaveImgInvokeFullPath(fileName);
                            AddStatusString("Save plate image : " + path, StatusModel.MSG_TYPE_INFO);
                            SingletonPattern<Logger>.Instance.SaveSucceedImage(currentData, path);
                        }
                    }
                    else
                    {
                        LogError("CarDetected number is NULL");
                        string infoLog = "차량 진입 인식 - 검출 실패";
                        AddStatusString(infoLog, StatusModel.MSG_TYPE_ERROR);
                    }
                    Log("OnPlateDetected result => " + carDetectedModel.ToString());
                }
                else
                {
                    LogError("OnPlateDetected result NULL");
                }
            }

            // The icon hides now; the gate stays closed until WaitNextDetect finishes.
            delayCoroutine = StartCoroutine(WaitNextDetect(DELAY_DETECT_NORMAL));
            carDetectedIcon.SetActive(false);
        }

        /// <summary>
        /// Replaces each character that cannot appear in a file name with an underscore and keeps
        /// the length, for example "a/b\c" becomes "a_b_c". Slash and backslash are checked
        /// explicitly because some platforms' invalid-character list does not include the
        /// backslash.
        /// </summary>
        private static string ToFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '/' || chars[i] == '\\' || Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Keeps the gate closed for the given seconds, then reopens it through ResetStreamable.
        /// </summary>
        private IEnumerator WaitNextDetect(float second)
        {
            canGetDetectedOfDelay = false;
            Debug.Log($">>>>> WaitNextDetect start sec : {second} : {canGetDetectedOfDelay}");
            yield return new WaitForSeconds(second);
            ResetStreamable();
            Debug.Log($"<<<<< WaitNextDetect end : {canGetDetectedOfDelay}");
        }

        IEnumerator UpdateLogFromeThread(string message)
        {
            AddStatusString(message, StatusModel.MSG_TYPE_INFO);
            yield return null;
        }

        /// <summary>
        /// Reopens automatic detection and hides the car icon.
        /// </summary>
        private void ResetStreamable()
        {
            canGetDetectedOfDelay = true;
            carDetectedIcon.SetActive(false);
        }

        private void AddStatusString(string str, int msgType)
        {
            // Reads gameObject.name directly, so callers must be on the main thread, unlike Log.
            string log = $"[{DateTime.Now}] [{gameObject.name}] {str}";
            if (statusLogItemContainer != null)
            {
                StatusModel item = new StatusModel
                {
                    Message = log,
                    MessageType = msgType
                };
                statusLogItemContainer.InsertItem(10000, item, statusObj.activeSelf);
            }
            SingletonPattern<Logger>.Instance.LogToFile(log);
        }

        //==============================================================================================================

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log($"{gameObject.name} screen Clicked isShowing : {isShowingScreen}");
            // While frames are showing, a click toggles full screen; otherwise it toggles the
            // connection inputs, and hiding them also hides the saved host list.
            if (isShowingScreen)
            {
                ScreenSizeBtnClicked();
            }
            else
            {
                connectionInputs.SetActive(!connectionInputs.activeSelf);
                if (!connectionInputs.activeSelf)
                {
                    connectionInfoScrollView.HideList();
                }
            }
        }

        /// <summary>
        /// The old channel's shutdown is started but not awaited. The new channel is plaintext to
        /// HOST:PORT and is stored in the channel field within the same expression.
        /// </summary>
        private GrpcStreamClient GetClientFromUserInput()
        {
            channel?.ShutdownAsync();
            return new GrpcStreamClient(new Rtspstream.Rtspstream.RtspstreamClient(
                channel = new Channel($"{ HOST }:{ PORT }", ChannelCredentials.Insecure))
                );
        }

        /// <summary>
        /// Clearing canStream ends the streaming loop; the coroutine and background task are also
        /// stopped directly. StopProcessing clears isShowingScreen once more after one second.
        /// </summary>
        private void StopStreaming()
        {
            canStream = false;
            if (streamingCoroutine != null)
            {
                StopCoroutine(streamingCoroutine);
            }
            grpcTask?.Cancel();
            streamImage.color = new Color32(53, 53, 53, 225);
            fpsTxt.text = "0";
            isCheckingServer = false;
            simpleAlert.HideAlertNotice();
            connectionInputs.SetActive(false);
            carDetectedIcon.SetActive(false);
            isShowingScreen = false;
            StartCoroutine(StopProcessing());
        }

        /// <summary>
        /// Also stops any pending detection reopen timer; it does not call ResetStreamable.
        /// </summary>
        public void ResetView()
        {
            StopStreaming();
            HideAPICallBtn();
            screenMenuBtn.ResetView();
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
        }

        /// <summary>
        /// The direction depends on scale: below 1 grows the view to fullScreenObject, otherwise it
        /// shrinks it back to originTrans. Clicks during an animation or in fullScreenMode are
        /// ignored.
        /// </summary>
        public void ScreenSizeBtnClicked()
        {
            if (isAnimating || fullScreenMode)
            {
                return;
            }

            if (transform.localScale.x < 1)
            {
                Log($"{gameObject.name} - full screen ");
                // Reparenting happens before growing so the view is placed under
                // frontParentOf4Screen for the whole animation.
                transform.SetParent(frontParentOf4Screen);
                transform.DOMove(fullScreenObject.transform.position, SCREEN_ANIM_DURATION).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                });
                transform.DOScale(fullScreenObject.transform.localScale, SCREEN_ANIM_DURATION).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    fullSizeBtnSprite.sprite = fullSizeIconSprites_Down;
                    isAnimating = false;
                });
            }
            else
            {
                Log($"{gameObject.name} - minimize screen");
                transform.DOMove(originTrans.position, SCREEN_ANIM_DURATION).SetEase(Ease.Linear);
                transform.DOScale(originTrans.localScale, SCREEN_ANIM_DURATION).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // Reparenting back waits until the shrink finishes.
                    transform.SetParent(originParent);
                    fullSizeBtnSprite.sprite = fullSizeIconSprites_Up;
                    isAnimating = false;
                });
            }
            // Set after the tweens start; only the scale tween's completion clears it.
            isAnimating = true;
        }

        public void StartBtnClicked()
        {
            connectionInputs.SetActive(true);
        }

        /// <summary>
        /// Checks the inputs, saves host and port, loads image sizes, and starts StartStreaming
        /// unless a readiness check is already running.
        /// </summary>
        public void StartStream()
        {
            string host = inputHost.text;
            string port = inputPort.text;
            Debug.Log($"Start Input [Host : {host}], [Port : {PORT}]");

            if (string.IsNullOrEmpty(host))
            {
                Debug.LogError($"Start host is NULL");
                AddStatusString("Error : Start stream but host is not set yet", StatusModel.MSG_TYPE_ERROR);
                return;
            }
            if (string.IsNullOrEmpty(port))
            {
                Debug.LogError($"Start port is NULL");
                AddStatusString("Error : Start stream but port is not set yet", StatusModel.MSG_TYPE_ERROR);
                return;
            }

            connectionInputs.SetActive(false);
            AddStatusString("영상 수신을 시작합니다", StatusModel.MSG_TYPE_INFO);

            detectWidth = SingletonPattern<PlayerPrefsHelper>.Instance.GetInt("detectsizewidth", 120);
            detectHeight = SingletonPattern<PlayerPrefsHelper>.Instance.GetInt("detectsizeheight", 120);
            streamWidth = SingletonPattern<PlayerPrefsHelper>.Instance.GetStreamingImageWidth();
            streamHeight = SingletonPattern<PlayerPrefsHelper>.Instance.GetStreamingImageHeight();

            HOST = host.Trim();
            PORT = ParseUtil.ParseStringToInt(port, 1004);

            SingletonPattern<PlayerPrefsHelper>.Instance.SetString("host", HOST);
            SingletonPattern<PlayerPrefsHelper>.Instance.SetInt("port", PORT);
            connectionInfoScrollView.SaveHost(HOST);

            Log($"Start [Host : {host}], [Port : {PORT}]");
            // Must be true before StartStreaming runs, because its frame loop only continues while
            // canStream holds.
            canStream = true;

            if (statusObj.activeSelf)
            {
                statusObj.SetActive(false);
            }
            // During a readiness check, the running coroutine is kept; it goes on with the client
            // built from the earlier HOST and PORT.
            if (!isCheckingServer)
            {
                if (streamingCoroutine != null)
                {
                    StopCoroutine(streamingCoroutine);
                }
                // Any previous stream is stopped before the new coroutine starts, so only one loop
                // uses client and grpcTask.
                grpcTask?.Cancel();
                streamingCoroutine = StartCoroutine(StartStreaming());
            }
        }

        public void StopBtnClicked()
        {
            StopStreaming();
            AddStatusString("영상 수신을 중지하였습니다", StatusModel.MSG_TYPE_INFO);
            Log($"Stop btn clicked isShowing : {isShowingScreen}");
        }

        /// <summary>
        /// Clears isShowingScreen again one second after a stop.
        /// </summary>
        private IEnumerator StopProcessing()
        {
            yield return new WaitForSeconds(1f);
            isShowingScreen = false;
        }

        //==============================================================================================================

        public void StatusBtnClicked()
        {
            StatusCloseBtnClicked();
        }

        public void ClearStatusBtnClicked()
        {
            // Clears the on-screen list only; lines already written to the log file stay.
            statusLogItemContainer.ClearItem();
        }

        public void StatusCloseBtnClicked()
        {
            statusObj.SetActive(!statusObj.activeSelf);
            // Refreshes the list after the visibility change.
            statusLogItemContainer.UpdateUI();
        }

        //==============================================================================================================
        public void CallAPI()
        {
            if (streamData != null
            && streamData.Image != null
            && streamData.Image.Length > 0)
            {
                byte[] data = streamData.Image.ToByteArray();
                currentData = data;
                Log($"CallAPI => dataLength : {streamData.Image.Length}");
                _ = Task.Run(async () =>
                {
                    await DetectPlateJob.Instance.GetCarInfo(data, OnPlateDetectResult);
                });
            }
            else
            {
                LogError("CallAPI data NULL");
            }
        }

        public void APIManualBtnClicked()
        {
            // The mode follows the button's current visibility: a hidden button turns manual mode
            // on.
            apiCallManually = !btnCallAPI.activeSelf;
            if (apiCallManually)
            {
                btnCallAPI.SetActive(apiCallManually);
                btnCallAPIToggle.GetComponent<ButtonChildTextMeshProSetter>().SetTextColorFirstChild(colorSelected);
                Vector3 originPos = btnCallAPI.transform.position;
                // The button starts at the toggle's position and slides out to where it was.
                btnCallAPI.transform.position = new Vector3(btnCallAPIToggle.transform.position.x, btnCallAPIToggle.transform.position.y, originPos.z);
                btnCallAPI.transform.DOMove(originPos, 0.2f).OnComplete(() =>
                {
                });
            }
            else
            {
                HideAPICallBtn();
            }
            // A pending reopen timer is stopped when the mode changes.
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            Log($"APIManualBtnClicked : {apiCallManually}");
        }

        /// <summary>
        /// Slides the button into the toggle, then restores its position and hides it, so the next
        /// show starts from the right spot.
        /// </summary>
        private void HideAPICallBtn()
        {
            Vector3 originPos = btnCallAPI.transform.position;
            btnCallAPIToggle.GetComponent<ButtonChildTextMeshProSetter>().SetTextColorFirstChild(Color.white);
            btnCallAPI.transform.DOMove(btnCallAPIToggle.transform.position, 0.2f).OnComplete(() =>
            {
                btnCallAPI.transform.position = originPos;
                btnCallAPI.SetActive(false);
            });
        }

        public void ShowConectionInfoScrollView()
        {
            connectionInfoScrollView.ShowList();
        }

        /// <summary>
        /// Uses the cached gameObjectName, so it can be called from the probe thread.
        /// </summary>
        private void Log(string msg)
        {
            msg = $"[{ gameObjectName }] [Debug] " + msg;
            Debug.Log(msg);
            SingletonPattern<Logger>.Instance.LogToFileWithTimeStamp(msg);
        }

        /// <summary>
        /// Same format and outputs as Log.
        /// </summary>
        private void LogError(string msg)
        {
            msg = $"[{ gameObjectName }] [Debug] " + msg;
            Debug.Log(msg);
            SingletonPattern<Logger>.Instance.LogToFileWithTimeStamp(msg);
        }

    } // ENd of Monobehavior

    public class MosScrollViewBaseItem
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// Message type constants stored in MessageType; the type defaults to info.
    /// </summary>
    public class StatusModel
    {
        public const int MSG_TYPE_ERROR = 0;
        public const int MSG_TYPE_WARNING = 1;
        public const int MSG_TYPE_INFO = 2;

        public string Message { get; set; }
        public int MessageType { get; set; } = MSG_TYPE_INFO;
    }

}
