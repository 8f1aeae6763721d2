/*
 * Bridges a native beacon-event SDK into Unity. Each public method checks the runtime platform and
 * calls a statically linked native library through P/Invoke on iPhone, calls a Java binding class
 * through AndroidJavaClass on Android, and returns NOT_SUPPOTED_PLATFORM anywhere else. Raw
 * integer results from both sides go through mappingResponceCode, which keeps a separate table for
 * each platform. Asynchronous results come back through three public static delegate fields.
 * Android reaches them through AndroidJavaProxy listeners and iOS through static
 * MonoPInvokeCallback methods. Because those fields are read only when the native side calls back,
 * they can be assigned any time before that happens.
 */
using UnityEngine;

/// <summary>
/// Every member is static, so all shared state lives in the three delegate fields and nothing is
/// tied to an instance.
/// </summary>
public class BeacappBinding
{

    /// <summary>
    /// Java-side implementation of the update-decision interface named in the base constructor.
    /// Android invokes shouldUpdate by name with a Java map.
    /// </summary>
    private class ShouldUpdateEventsListener : AndroidJavaProxy
    {
        public ShouldUpdateEventsListener() : base("com.beacapp.ShouldUpdateEventsListener") { }

        public bool shouldUpdate(AndroidJavaObject map)
        {
            // The map value is a boxed Java Boolean, so it is fetched as an object and unboxed
            // with booleanValue.
            AndroidJavaObject jbool = map.Call<AndroidJavaObject>("get", "alreadyNewest");
            var alreadyNewest = jbool.Call<bool>("booleanValue");
            // A caller-supplied delegate takes precedence. Without one, the result is the negation
            // of alreadyNewest: true gives false (skip the update) and false gives true (update).
            if (shouldUpdateEventCallback != null)
                return shouldUpdateEventCallback(alreadyNewest);
            else
            {
                if (alreadyNewest)
                    return false;
                else
                    return true;
            }
        }
    }

    /// <summary>
    /// Receives progress and completion notifications for the update started by updateEvent_.
    /// </summary>
    private class UpdateEventsListener : AndroidJavaProxy
    {
        public UpdateEventsListener() : base("com.beacapp.UpdateEventsListener") { }

        /// <summary>
        /// Progress values are discarded; no delegate exposes them to C#.
        /// </summary>
        public void onProgress(int i, int i1)
        {

        }

        public void onFinished(AndroidJavaObject e)
        {
            if (eventCallback != null)
            {
                // The completion code is read from the Java object and translated with the Android
                // table. When eventCallback is null, the result is dropped silently.
                var o = e.Call<int>("getCode");
                BeacappResponceCode responseCode = mappingResponceCode(o);
                eventCallback(responseCode);
            }
        }
    }

    /// <summary>
    /// Java-side listener registered by startScan_ that forwards each fired event to
    /// fireEventCallback.
    /// </summary>
    private class FireEventListener : AndroidJavaProxy
    {
        public FireEventListener() : base("com.beacapp.FireEventListener"){}
        public void fireEvent(AndroidJavaObject data)
        {
            if (fireEventCallback != null)
            {
                // The payload is flattened with Java toString, so C# receives only that string
                // form, and any parsing is left to the delegate.
                var fireEvent = data.Call<string>("toString");
                fireEventCallback(fireEvent);
            }
        }
    }


    /// <summary>
    /// The signature is shared by the user hook, the Android proxy logic and the iOS P/Invoke
    /// registration in setShouldUpdateEvent.
    /// </summary>
    public delegate bool ShouldUpdateEventCallback(bool alreadyNewest);
    public static ShouldUpdateEventCallback shouldUpdateEventCallback;

    /// <summary>
    /// The user callback receives the already-mapped enum. The iOS variant carries the raw int,
    /// because native code hands over a plain integer that didFinishUpdate then converts.
    /// </summary>
    public delegate void EventUpdateCallback(BeacappResponceCode responseCode);
    public delegate void EventUpdateCallbackforiOS(int updateResult);
    public static EventUpdateCallback eventCallback;

    public delegate void FireEventCallback(string fireEvent);

    /// <summary>
    /// Receives the raw event string on both platforms.
    /// </summary>
    public static FireEventCallback fireEventCallback;

    /// <summary>
    /// "__Internal" binds these externs to functions linked into the iOS player binary. They are
    /// called only inside IPhonePlayer branches.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int initializeBeacapp(string requestToken, string secretKey);

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern string getDeviceID();

    /// <summary>
    /// The delegate is marshalled to native code as a function pointer. Under AOT compilation the
    /// target must be a static method marked MonoPInvokeCallback, which is why didFinishUpdate and
    /// the other iOS callbacks are static.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int UpdateEvent(EventUpdateCallbackforiOS method);

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern void setShouldUpdateEvent(ShouldUpdateEventCallback method);

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int startScan(FireEventCallback fireEventCallback);

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int stopScan();

    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int setAdditionalLog(string additionalLog);


    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int sendCustomLog(string customLog);


    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern int clearActivationData();
    

    /// <summary>
    /// These values form the binding's own code space and are separate from the raw integers native
    /// code returns; mappingResponceCode translates between the two.
    /// </summary>
    public enum BeacappResponceCode : int
    {
        SUCCESS = 0,
        INVALID_ACTIVATION_KEY = 0xF000,
        NOT_INITIALIZE_YET = 0XF001,
        DB_ERROR = 0XF002,
        NETEORK_ERROR = 0xF003,
        ACCESS_TOKEN_EXPIRED = 0xF004,
        NOT_SUPPOTED_BLUETOOTH = 0xF005,
        INVALID_SDK_VERSION = 0xF006,
        NEED_DELEGATE_SET = 0xF007,
        INVALID_BACKGROUND_RUNNING = 0xF008,
        INVALID_DATA = 0xF009,
        CANNOT_START_LOCATION = 0xF00A,
        CANNOT_START_SCAN = 0xF00B,
        AWS_ERROR = 0xF00C,
        ALREADY_SCANNING = 0xF00D,
        /// <summary>
        /// Produced locally, without any native call, when the player is neither iPhone nor
        /// Android.
        /// </summary>
        NOT_SUPPOTED_PLATFORM = 0XFFFE,
        UNKOWN_ERROR = 0xFFFF
    }

    public static BeacappResponceCode initializeBeacapp_(string requestToken, string secretKey)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var responce = initializeBeacapp(requestToken, secretKey);
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                // The Java class is used only for static calls. Typing it as AndroidJavaObject
                // works because AndroidJavaClass derives from it.
                AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");

                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                // The current activity is obtained from UnityPlayer only so that its application
                // context, not the activity itself, can be passed to the Java initializer.
                AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

                var responce = beacapp.CallStatic<int>("initializeBeacapp", new object[] { context, requestToken, secretKey });
                return mappingResponceCode(responce);
            }
            catch (AndroidJavaException e)
            {
                // Only Java exceptions on Android are caught here; they are logged and reported as
                // UNKOWN_ERROR. The iOS branch and the other methods have no catch.
                Debug.Log(e.Message);
                return BeacappResponceCode.UNKOWN_ERROR;
            }

        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }

    public static string getDeviceID_()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return getDeviceID();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            var deviceID = beacapp.CallStatic<string>("getDeviceId");
            return deviceID;
        }
        else
        {
            // Unsupported platforms get a fixed message string instead of null, so callers cannot
            // detect this case with a null check.
            return "do not support Beacapp";
        }
    }

    public static BeacappResponceCode updateEvent_()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The decision hook is registered before UpdateEvent so the native update can consult
            // it.
            setShouldUpdateEvent(shouldUpdateEventsCallbackfromiOS);
            var responce = UpdateEvent(didFinishUpdate);
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            // Both listeners are registered before startUpdateEvents, with fresh proxy instances
            // on every call. The returned code is separate from the final result, which arrives
            // later through eventCallback.
            beacapp.CallStatic("setUpdateEventsListener",new UpdateEventsListener());
            beacapp.CallStatic("setShouldUpdateEventsListener", new ShouldUpdateEventsListener());
            var responce = beacapp.CallStatic<int>("startUpdateEvents");
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }

    // Delegate for iOS 
    [AOT.MonoPInvokeCallback(typeof(ShouldUpdateEventCallback))]
    private static bool shouldUpdateEventsCallbackfromiOS(bool alreadyNewest)
    {
        // Applies the same default as the Android listener: with no delegate, it updates only when
        // alreadyNewest is false.
        if (shouldUpdateEventCallback != null)
            return shouldUpdateEventCallback(alreadyNewest);
        else
        {
            if (alreadyNewest)
                return false;
            else
                return true;
        }
    }

    [AOT.MonoPInvokeCallback(typeof(EventUpdateCallbackforiOS))]
    private static void didFinishUpdate(int updateResult)
    {
        // A missing delegate drops the finished result. Otherwise the raw int is translated with
        // the iOS table before delivery.
        if (eventCallback != null)
        {
            BeacappResponceCode responseCode = mappingResponceCode(updateResult);
            eventCallback(responseCode);
        }
    }


    public static BeacappResponceCode startScan_()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // fireEvent is handed to native code as the scan callback for this scan.
            var responce = startScan(fireEvent);
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            // The listener is set before startScan so that events fired as soon as scanning begins
            // are not missed.
            beacapp.CallStatic("setFireEventListener", new FireEventListener());
            var responce = beacapp.CallStatic<int>("startScan");
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }

    }

    [AOT.MonoPInvokeCallback(typeof(FireEventCallback))]
    private static void fireEvent(string eventString)
    {
        // A no-op when fireEventCallback is null.
        if (fireEventCallback != null)
            fireEventCallback(eventString);
    }

    /// <summary>
    /// Passes no callback and only maps the returned code. Nothing here clears the registered
    /// listeners or delegate fields.
    /// </summary>
    public static BeacappResponceCode stopScan_()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var responce = stopScan();
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            var responce = beacapp.CallStatic<int>("stopScan");
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }

    /// <summary>
    /// Forwards the string unchanged to the native setter and maps the returned code.
    /// </summary>
    public static BeacappResponceCode setAdditionalLog_(string additionalLog)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var responce = setAdditionalLog(additionalLog);
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            var responce = beacapp.CallStatic<int>("setAdditionalLog", additionalLog);
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }

    /// <summary>
    /// Same pattern as setAdditionalLog_, but calls the native sendCustomLog.
    /// </summary>
    public static BeacappResponceCode sendCustomLog_(string customLog)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var responce = sendCustomLog(customLog);
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            var responce = beacapp.CallStatic<int>("sendCustomLog",customLog);
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }


    /// <summary>
    /// Asks native code to clear activation data and maps the returned code.
    /// </summary>
    public static BeacappResponceCode clearActivationData_()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var responce = clearActivationData();
            return mappingResponceCode(responce);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject beacapp = new AndroidJavaClass("beacapp.jp.co.allatix.unitypluginandroidbeacapp.androidBeacappBinding");
            var responce = beacapp.CallStatic<int>("clearActivationData");
            return mappingResponceCode(responce);
        }
        else
        {
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }

    /// <summary>
    /// The table is chosen by the current platform, so a raw value must be mapped on the platform
    /// that produced it.
    /// </summary>
    private static BeacappResponceCode mappingResponceCode(int responce)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            switch (responce)
            {
                case 0:
                    return BeacappResponceCode.SUCCESS;
                // Raw codes 1000 through 1010 map in order to the enum's first eleven error
                // members. Then 1011 maps to AWS_ERROR and 1012 to ALREADY_SCANNING; for example,
                // 1011 yields AWS_ERROR, not CANNOT_START_SCAN.
                case 1000:
                    return BeacappResponceCode.INVALID_ACTIVATION_KEY;
                case 1001:
                    return BeacappResponceCode.NOT_INITIALIZE_YET;
                case 1002:
                    return BeacappResponceCode.DB_ERROR;
                case 1003:
                    return BeacappResponceCode.NETEORK_ERROR;
                case 1004:
                    return BeacappResponceCode.ACCESS_TOKEN_EXPIRED;
                case 1005:
                    return BeacappResponceCode.NOT_SUPPOTED_BLUETOOTH;
                case 1006:
                    return BeacappResponceCode.INVALID_SDK_VERSION;
                case 1007:
                    return BeacappResponceCode.NEED_DELEGATE_SET;
                case 1008:
                    return BeacappResponceCode.INVALID_BACKGROUND_RUNNING;
                case 1009:
                    return BeacappResponceCode.INVALID_DATA;
                case 1010:
                    return BeacappResponceCode.CANNOT_START_LOCATION;
                case 1011:
                    return BeacappResponceCode.AWS_ERROR;
                case 1012:
                    return BeacappResponceCode.ALREADY_SCANNING;
                case 9999:
                    return BeacappResponceCode.UNKOWN_ERROR;
                // Any unlisted value, such as 1013 or a negative number, becomes UNKOWN_ERROR, the
                // same as 9999.
                default:
                    return BeacappResponceCode.UNKOWN_ERROR;
            }
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            switch (responce)
            {
                case 0:
                    return BeacappResponceCode.SUCCESS;
                case 1000:
                    return BeacappResponceCode.INVALID_ACTIVATION_KEY;
                case 1001:
                    return BeacappResponceCode.NOT_INITIALIZE_YET;
                case 1002:
                    return BeacappResponceCode.DB_ERROR;
                case 1003:
                    return BeacappResponceCode.NETEORK_ERROR;
                case 1004:
                    return BeacappResponceCode.ACCESS_TOKEN_EXPIRED;
                case 1005:
                    return BeacappResponceCode.NOT_SUPPOTED_BLUETOOTH;
                // On Android, 1005 and 1006 both map to NOT_SUPPOTED_BLUETOOTH, and 1007 maps to
                // CANNOT_START_SCAN. The same raw 1007 therefore means NEED_DELEGATE_SET on iOS
                // but CANNOT_START_SCAN on Android.
                case 1006:
                    return BeacappResponceCode.NOT_SUPPOTED_BLUETOOTH;
                case 1007:
                    return BeacappResponceCode.CANNOT_START_SCAN;
                case 9999:
                    return BeacappResponceCode.UNKOWN_ERROR;
                // Any unlisted value becomes UNKOWN_ERROR, so raw codes above 1007 from Android
                // are not distinguished.
                default:
                    return BeacappResponceCode.UNKOWN_ERROR;
            }
        }
        else
        {
            // On other platforms every input, including 0, maps to NOT_SUPPOTED_PLATFORM.
            return BeacappResponceCode.NOT_SUPPOTED_PLATFORM;
        }
    }
}
