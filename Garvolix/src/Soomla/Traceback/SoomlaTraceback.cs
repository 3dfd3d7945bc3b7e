using Soomla.Traceback.Singletons;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Soomla.Traceback
{
    /// <summary>
    /// Singleton bridge from Unity to the Android Traceback plugin. Every native call runs inside
    /// its own JNI local frame.
    /// </summary>
    public class SoomlaTraceback : CodeGeneratedSingleton
    {
        private const string TAG = "SOOMLA Traceback";
        private const bool DEBUG = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public SoomlaTraceback() : base() { }

        /**
         * See the `SingletonBehaviour` for an explanation about this function.
         */
        protected override bool DontDestroySingleton
        {
            // Returning true keeps the singleton alive across scene loads.
            get
            {
                return true;
            }
        }

        protected override void InitAfterRegisteringAsSingleInstance()
        {
            base.InitAfterRegisteringAsSingleInstance();
        }

        /// <summary>
        /// Initializes the traceback plugin on Android.
        /// </summary>
        /// <param name="appKey">The app key issued on the hw admin panel.</param>
        /// <param name="userId">The user id of the current user.</param>
        public static void Initialize(string appKey, string userId)
        {
            // Same as the three-argument overload, with test mode off.
            Initialize(appKey, userId, false);
        }

        /// <summary>
        /// Initializes the traceback plugin on Android.
        /// </summary>
        /// <param name="appKey">The app key issued on the hw admin panel.</param>
        /// <param name="userId">The user id of the current user.</param>
        /// <param name="testMode">Whether the native plugin runs in test mode.</param>
        public static void Initialize(string appKey, string userId, bool testMode)
        {
            /**
             * Registers the SoomlaTraceback as a single instance.
             */
            UnitySingleton.GetSynchronousCodeGeneratedInstance<SoomlaTraceback>();

            // The frame bounds the JNI local references made by the Java class lookup.
            // PopLocalFrame releases them, so every push needs its matching pop.
            AndroidJNI.PushLocalFrame(100);
            using(var androidClass = new AndroidJavaClass("com.soomla.traceback.LogUtils")) {
                // Native plugin debug logging is switched off here, before initialize runs.
                androidClass.SetStatic("logDebug", false);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);

            TracebackUtils.LogDebug(TAG, "SOOMLA/UNITY Initializing Traceback");

            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                var cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                // The native initialize call receives the current Unity activity as its first
                // argument.
                var _this_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                // Argument order must match the Java signature: activity, appKey, userId,
                // testMode.
                cls_SoomlaTraceback.CallStatic("initialize", _this_Activity, appKey, userId, testMode);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        /// <summary>
        /// Sets the user's consent for processing their personal data.
        /// </summary>
        /// <param name="userConsent">Whether the user gave consent.</param>
        public static void SetUserConsent(bool userConsent)
        {
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                cls_SoomlaTraceback.CallStatic("setUserConsent", userConsent);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        /// <summary>
        /// Adds tags to user property data.
        /// </summary>
        /// <param name="tags">List of tags.</param>
        public static void AddTags(List<string> tags)
        {
            // Tags go to the plugin as one string built by jsonStringFromList. A null or empty
            // list is sent as an empty string.
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {             
                cls_SoomlaTraceback.CallStatic("addTags", jsonStringFromList(tags));
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        /// <summary>
        /// Removes tags from user property data.
        /// </summary>
        /// <param name="tags">List of tags.</param>
        public static void RemoveTags(List<string> tags)
        {
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                cls_SoomlaTraceback.CallStatic("removeTags", jsonStringFromList(tags));
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        /// <summary>
        /// Reports a completed in-app purchase to the native plugin.
        /// </summary>
        public static void OnInAppPurchaseCompleted(string itemId, double amount, string currency)
        {
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                // The amount goes across as a double, with no rounding or currency conversion on
                // this side.
                cls_SoomlaTraceback.CallStatic("onInAppPurchaseCompleted", itemId, amount, currency);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        /// <summary>
        /// Returns an empty string, not an empty JSON value, for a null or zero-count list.
        /// Otherwise elements are added in list order, duplicates included.
        /// </summary>
        private static string jsonStringFromList(List<string> list)
        {
            if (list == null || list.Count == 0) {
                return string.Empty;
            }
            
            var jsonObject = new JSONObject();
            foreach (var element in list) {
                jsonObject.Add(element);
            }

            return jsonObject.ToString();
        }

        private static void SendEventToHw(string eventJson)
        {
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                cls_SoomlaTraceback.CallStatic("sendEvent", eventJson);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        private static void InitNativeLibs(string initJson)
        {
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                cls_SoomlaTraceback.CallStatic("initNative", initJson);
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        private static string RunNative(string runJson)
        {
            return RunNativeWithObject(runJson, null);
        }

        /// <summary>
        /// A null param selects the one-argument runNative overload. Any other object is passed as
        /// a second argument.
        /// </summary>
        private static string RunNativeWithObject(string runJson, System.Object param)
        {
            string res;
            AndroidJNI.PushLocalFrame(100);
            using (var cls_SoomlaTraceback = new AndroidJavaClass("com.soomla.traceback.unity.SoomlaTraceback"))
            {
                if (param != null) {
                    res = cls_SoomlaTraceback.CallStatic<string>("runNative", runJson, param);
                } else {
                    res = cls_SoomlaTraceback.CallStatic<string>("runNative", runJson);
                }
            }
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
            // res is always assigned, because both branches set it before the frame is popped.
            return res;
        }

    }
}
