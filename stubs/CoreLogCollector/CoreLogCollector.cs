// Stand-in for the GRound analytics and sign-up SDK (CoreLogCollector): not the real SDK, and no
// server is reached. It keeps each call made, in order.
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

    static StorageCoreManager() { EngineLoop.Resetting += () => Calls.Clear(); }

    public string memberID;

    public void Initialize() { Calls.Add("Initialize " + memberID); }

    public CoreApi GetApi() { return new CoreApi(); }

    public static string GetReferrerName() { return "GRound"; }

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
