// Stand-in for the GRound analytics and sign-up SDK (CoreLogCollector): not the real SDK, and no
// server is reached. It keeps each call made, in order; the install referrer is the one the host set
// (none unless set), as a launcher would pass it.
using System.Collections.Generic;
using UnityEngine;

namespace CoreLogCollector.DataModel.Models.Enums
{
    public enum InstallType { FromGRound }
    public enum StateType { Yes }
    public enum ResultType { Win }
    public enum ConnectType { ConnectDB }
    public enum FlowType { Begin, End }
}

public class StorageCoreManager : MonoBehaviour
{
    /// <summary>The calls made to the SDK, e.g. "ConnectInfos ConnectDB Login Begin".</summary>
    public static readonly List<string> Calls = new List<string>();

    /// <summary>The referrer the launcher passed at install (stand-in only: the host sets it; none by default).</summary>
    public static string ReferrerName;

    static StorageCoreManager() { EngineLoop.Resetting += () => { Calls.Clear(); ReferrerName = null; }; }

    public string memberID;

    public void Initialize() { Calls.Add("Initialize " + memberID); }

    public CoreApi GetApi() { return new CoreApi(); }

    public static string GetReferrerName() { return ReferrerName; }

    public class CoreApi
    {
        public void InstallInfos(CoreLogCollector.DataModel.Models.Enums.InstallType installType, string referrer, string appVersion,
            CoreLogCollector.DataModel.Models.Enums.StateType state, CoreLogCollector.DataModel.Models.Enums.ResultType result, string errorMessage, string other)
        {
            Calls.Add($"InstallInfos {installType} {referrer} {appVersion} {state} {result}");
        }

        public void ConnectInfos(CoreLogCollector.DataModel.Models.Enums.ConnectType connectType, string action, CoreLogCollector.DataModel.Models.Enums.FlowType flow)
        {
            Calls.Add($"ConnectInfos {connectType} {action} {flow}");
        }
    }
}
