using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AppAnalytics.Interop {
	/// <summary>
	/// This class represents a remote object
	/// </summary>
	public class Analytics : Peru.BaseObject {
    public const string DllName = "analytics_shared.dll";

    #region Bindings

    /// <summary>
    /// set global verbose loggin mode
    /// </summary>
    /// <param name="bIsVerbose"> state of verbose logging</param>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern void ANALYTICS_setGlobalVerboseLoggingMode(bool bIsVerbose);

    /// <summary>
    /// create the API object
    /// </summary>
    /// <param name="pLogManagerPtr">output pointer to log manager</param>
    /// <returns>API object or null if operation failed</returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern IntPtr ANALYTICS_CreateObject(IntPtr pLogManagerPtr);

    /// <summary>
    /// start a new analytics session
    /// </summary>
    /// <param name="sAppAnalyticsKey">the application analytics key, you can find this in the Google Analytics Admin console</param>
    /// <param name="sAppVersionString">the application version</param>
    /// <param name="sAnalyticsIdValueStoreUri">Uri to the device Id value store to get the analytics Id</param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <returns>
    /// true if operation was successful, false otherwise
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_startSession(
      IntPtr pAnalyticsObject,
      [MarshalAs(UnmanagedType.LPWStr)] string sAppAnalyticsKey,
      [MarshalAs(UnmanagedType.LPWStr)] string sAppVersionString,
      [MarshalAs(UnmanagedType.LPWStr)] string sAnalyticsIdValueStoreUri,
      [MarshalAs(UnmanagedType.LPWStr)] string pValueStoreEntryNameEnding
    );

    /// <summary>
    /// start a new analytics session with value store
    /// </summary>
    /// <param name="sAppAnalyticsKey">the application analytics key, you can find this in the Google Analytics Admin console</param>
    /// <param name="sAppVersionString">the application version</param>
    /// <param name="pAnalyticsIdValueStore">value store for use analytics Id</param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <returns>
    /// true if operation was successful, false otherwise
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_startSessionByValueStore(
      IntPtr pAnalyticsObject,
      [MarshalAs(UnmanagedType.LPWStr)] string sAppAnalyticsKey,
      [MarshalAs(UnmanagedType.LPWStr)] string sAppVersionString,
      IntPtr pAnalyticsIdValueStore,
      [MarshalAs(UnmanagedType.LPWStr)] string pValueStoreEntryNameEnding
    );

    /// <summary>
    /// Check whether analytics session is started for provided analytics object
    /// </summary>
    /// <returns>return true, when analytics session is started</returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_isSessionRunning(
      IntPtr pAnalyticsObject
    );

    /// <summary>
    /// end analytics session
    /// </summary>
    /// <returns>
    /// report if operation was successful
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_endSession(
      IntPtr pAnalyticsObject
    );

    /// <summary>
    /// record an analytics screen view event (NOTE: no session end required for that event!)
    /// </summary>
    /// <param name="sScreenName">viewed screen name to record</param>
    /// <param name="pAdditionalParamsMap">additional parameters event params to report, NOTE: those param keys will be prefixed with PARAM_, NOTE, the parameter object instance should be deleted immediately after this call!</param>
    /// <returns>
    /// true if event reporting was successful
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_recordScreenView(
      IntPtr pAnalyticsObject,
      [MarshalAs(UnmanagedType.LPWStr)] string sScreenName,
      IntPtr pAdditionalParamsMap
    );

    /// <summary>
    /// record an analytics event (NOTE: no session end required for that event!)
    /// </summary>
    /// <param name="sEventName">event name to record</param>
    /// <param name="sScreenName">event screen name to record</param>
    /// <param name="pAdditionalParamsMap">additional parameters event params to report, NOTE: those param keys will be prefixed with PARAM_, NOTE, the parameter object instance should be deleted immediately after this call!</param>
    /// <param name="nEventCount">event count to report</param>
    /// <param name="fEventAmount">event amount to report</param>
    /// <returns>
    /// true if event reporting was successful
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern bool ANALYTICS_recordEvent(
      IntPtr pAnalyticsObject,
      [MarshalAs(UnmanagedType.LPWStr)] string sEventName,
      [MarshalAs(UnmanagedType.LPWStr)] string sScreenName,
      IntPtr pAdditionalParamsMap,
      int nEventCount,
      double fEventAmount
    );

    /// <summary>
    /// get or create device Id to use as Google Analytics User Id
    /// </summary>
    /// <param name="sAnalyticsIdValueStoreUri">value store name to use for get and store the Google Analytics User Id</param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <param name="pAlreadyStored">bool flag to report that device Id exists in value store already</param>
    /// <returns>
    /// device id
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern IntPtr ANALYTICS_getOrCreateDeviceId(
      [MarshalAs(UnmanagedType.LPWStr)] string sAnalyticsIdValueStoreUri,
      [MarshalAs(UnmanagedType.LPWStr)] string pValueStoreEntryNameEnding,
      ref bool pAlreadyStored
    );

    /// <summary>
    /// get or create device Id to use as Google Analytics User Id
    /// </summary>
    /// <param name="pAnalyticsIdValueStore">value store to use for get and store the Google Analytics User Id</param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <param name="pAlreadyStored">bool flag to report that device Id exists in value store already</param>
    /// <returns>
    /// device id
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern IntPtr ANALYTICS_getOrCreateDeviceIdWithValueStore(
      IntPtr pAnalyticsIdValueStore,
      [MarshalAs(UnmanagedType.LPWStr)] string pValueStoreEntryNameEnding,
      ref bool pAlreadyStored
    );

    /// <summary>
    /// create a params map object for event parameters
    /// </summary>
    /// <returns>
    /// params map object
    /// </returns>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern IntPtr ANALYTICS_CreateParamsMap();

    /// <summary>
    /// add parameter to map
    /// </summary>
    /// <param name="pObject">map to add parameter to</param>
    /// <param name="sParamName">name of event parameter</param>
    /// <param name="sParamValue">value of event parameter</param>
    [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
    protected static extern void ANALYTICS_AddParamToMap(
      IntPtr pObject,
      [MarshalAs(UnmanagedType.LPWStr)] string sParamName,
      [MarshalAs(UnmanagedType.LPWStr)] string sParamValue
    );

    #endregion /// Bindings

    public Analytics(IntPtr _Instance) : base(_Instance) { }

    public override void Dispose() {
      if (Instance != IntPtr.Zero) {
        endSession();
      }
      base.Dispose();
    }

    #region Creation

    public static Analytics createInstance(IntPtr pLogManagerPtr) {
      IntPtr pAnalyticsObject = ANALYTICS_CreateObject(pLogManagerPtr);
      if (pAnalyticsObject == IntPtr.Zero)
        return null;

      return new Analytics(pAnalyticsObject);
    }

    #endregion // Creation

    /// <summary>
    /// Set the global verbose logging mode, this enables detailed logging of the Analytics session.
    /// </summary>
    /// <param name="bIsVerbose">Verbose logging mode</param>
    public static void setGlobalVerboseLoggingMode(bool bIsVerbose) {
      ANALYTICS_setGlobalVerboseLoggingMode(bIsVerbose);
    }

    /// <summary>
    /// start a new analytics session
    /// </summary>
    /// <param name="sAppAnalyticsKey">the application analytics key, you can find this in the Google Analytics Admin console</param>
    /// <param name="sAppVersionString">the application version</param>
    /// <param name="analyticsIdValueStoreUri">Uri to the ValueStore for use analytics Id</param>
    /// <param name="sValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <returns>
    /// true if operation was successful, false otherwise
    /// </returns>
    public bool startSession(
      string sAppAnalyticsKey,
      string sAppVersionString,
      System.Uri analyticsIdValueStoreUri,
      string sValueStoreEntryNameEnding = ""
    ) {
      return ANALYTICS_startSession(
        instance,
        sAppAnalyticsKey,
        sAppVersionString,
        analyticsIdValueStoreUri.ToString(),
        sValueStoreEntryNameEnding
      );
    }
    public bool startSession(
      string sAppAnalyticsKey,
      string sAppVersionString,
      Peru.Uri analyticsIdValueStoreUri,
      string sValueStoreEntryNameEnding = ""
    ) {
      return ANALYTICS_startSession(
        instance,
        sAppAnalyticsKey,
        sAppVersionString,
        analyticsIdValueStoreUri.ToString(),
        sValueStoreEntryNameEnding
      );
    }

    /// <summary>
    /// start a new analytics session with value store
    /// </summary>
    /// <param name="sAppAnalyticsKey">the application analytics key, you can find this in the Google Analytics Admin console</param>
    /// <param name="sAppVersionString">the application version</param>
    /// <param name="analyticsIdValueStore">ValueStore for use analytics Id</param>
    /// <param name="sValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <returns>
    /// true if operation was successful, false otherwise
    /// </returns>
    public bool startSession(
      string sAppAnalyticsKey,
      string sAppVersionString,
      Peru.ValueStore analyticsIdValueStore,
      string sValueStoreEntryNameEnding = ""
    ) {
      return ANALYTICS_startSessionByValueStore(
        instance,
        sAppAnalyticsKey,
        sAppVersionString,
        analyticsIdValueStore != null ? analyticsIdValueStore.Instance : IntPtr.Zero,
        sValueStoreEntryNameEnding
      );
    }

    /// <summary>
    /// Check whether analytics session is started for provided analytics object
    /// </summary>
    /// <returns>return true, when analytics session is started</returns>
    public bool isSessionRunning() {
      return ANALYTICS_isSessionRunning(instance);
    }

    /// <summary>
    /// end analytics session
    /// </summary>
    /// <returns>
    /// report if operation was successful
    /// </returns>
    public bool endSession() {
      return ANALYTICS_endSession(instance);
    }

    /// <summary>
    /// record an analytics screen view event (NOTE: no session end required for that event!)
    /// </summary>
    /// <param name="sScreenName">viewed screen name to record</param>
    /// <param name="additionalParamsMap">additional parameters event params to report</param>
    /// <returns>
    /// true if event reporting was successful
    /// </returns>
    public bool recordScreenView(
      string sScreenName,
      Dictionary<string, string> additionalParamsMap = null
    ) {
      if (sScreenName.Length <= 0)
        return false;

      bool result = false;
      using (Peru.BaseObject paramsMap = _createParamsMap(additionalParamsMap)) {
        result = ANALYTICS_recordScreenView(
            instance,
            sScreenName,
            paramsMap.Instance
        );
      }
      return result;
    }

    /// <summary>
    /// record an analytics event (NOTE: no session end required for that event!)
    /// </summary>
    /// <param name="sEventName">event name to record</param>
    /// <param name="sScreenName">event screen name to record</param>
    /// <param name="additionalParamsMap">additional parameters event params to report</param>
    /// <param name="nEventCount">event count to report</param>
    /// <param name="fEventAmount">event amount to report</param>
    /// <returns>
    /// true if event reporting was successful
    /// </returns>
    public bool recordEvent(
      string sEventName,
      string sScreenName = "",
      Dictionary<string, string> additionalParamsMap = null,
      int nEventCount = 1,
      double fEventAmount = 0.0
    ) {
      if (sEventName.Length <= 0)
        return false;

      bool result = false;
      using (Peru.BaseObject paramsMap = _createParamsMap(additionalParamsMap)) {
        result = ANALYTICS_recordEvent(
          instance,
          sEventName,
          sScreenName,
          paramsMap.Instance,
          nEventCount,
          fEventAmount
        );
      }
      return result;
    }

    #region Device Identification Support Provisioning

    // DEPRECATED
    /// <summary>
    /// get or create device Id to use as Google Analytics User Id
    /// </summary>
    /// <param name="analyticsIdValueStoreUri">
    /// value store name to use for get and store the Google Analytics User Id
    /// </param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <param name="pAlreadyStored">
    /// bool flag to report that device Id exists in value store already
    /// </param>
    /// <returns>
    /// device id
    /// </returns>
    private static string getOrCreateDeviceId(
      System.Uri analyticsIdValueStoreUri,
      string pValueStoreEntryNameEnding,
      ref bool pAlreadyStored
    ) {
      return Peru.Utils.getStringFromIntPtr(ANALYTICS_getOrCreateDeviceId(
        analyticsIdValueStoreUri.ToString(),
        pValueStoreEntryNameEnding,
        ref pAlreadyStored
      ));
    }
    private static string getOrCreateDeviceId(
      Peru.Uri analyticsIdValueStoreUri,
      string pValueStoreEntryNameEnding,
      ref bool pAlreadyStored
    ) {
      return Peru.Utils.getStringFromIntPtr(ANALYTICS_getOrCreateDeviceId(
        analyticsIdValueStoreUri.ToString(),
        pValueStoreEntryNameEnding,
        ref pAlreadyStored
      ));
    }

    // DEPRECATED
    /// <summary>
    /// get or create device Id to use as Google Analytics User Id
    /// </summary>
    /// <param name="analyticsIdValueStore">value store to use for get and store the Google Analytics User Id</param>
    /// <param name="pValueStoreEntryNameEnding">Value store entry name ending</param>
    /// <param name="pAlreadyStored">bool flag to report that device Id exists in value store already</param>
    /// <returns>
    /// device id
    /// </returns>
    private static string getOrCreateDeviceId(
      Peru.ValueStore analyticsIdValueStore,
      string pValueStoreEntryNameEnding,
      ref bool pAlreadyStored
    ) {
      return Peru.Utils.getStringFromIntPtr(ANALYTICS_getOrCreateDeviceIdWithValueStore(
        analyticsIdValueStore != null ? analyticsIdValueStore.Instance : IntPtr.Zero,
        pValueStoreEntryNameEnding,
        ref pAlreadyStored
      ));
    }

    #endregion // Device Identification Support Provisioning

    /// <summary>
    /// create a params map object for event parameters
    /// </summary>
    /// <returns>
    /// params map object
    /// </returns>
    private Peru.BaseObject _createParamsMap(
      Dictionary<string, string> additionalParamsMap
    ) {
      if (additionalParamsMap == null || additionalParamsMap.Count <= 0)
        return new Peru.BaseObject(IntPtr.Zero);

      var result = new Peru.BaseObject(ANALYTICS_CreateParamsMap());
      if (result.Instance == IntPtr.Zero)
        return result;

      foreach (var kvp in additionalParamsMap) {
        if (kvp.Key.Length <= 0) {
          continue;
        }

        ANALYTICS_AddParamToMap(
          result.Instance,
          kvp.Key,
          kvp.Value
        );
      }

      return result;
    }
  }
}
