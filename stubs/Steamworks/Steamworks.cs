// Plain stand-in for the Steam client API, a platform and sign-in service that is not rebuilt.
// It answers as a machine on which no Steam client runs: Init fails, the user is not logged on,
// no workshop item is subscribed, and each workshop request completes with "not logged on".
// Only the members the game calls are here.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultAccessDenied = 15,
        k_EResultTimeout = 16,
        k_EResultBanned = 17,
        k_EResultNotLoggedOn = 21,
    }

    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid = 0,
        k_EItemUpdateStatusPreparingConfig = 1,
        k_EItemUpdateStatusPreparingContent = 2,
        k_EItemUpdateStatusUploadingContent = 3,
        k_EItemUpdateStatusUploadingPreviewFile = 4,
        k_EItemUpdateStatusCommittingChanges = 5,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        /// <summary>The account part is the low 32 bits of the id.</summary>
        public AccountID_t GetAccountID() { return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul)); }
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xFFFFFFFFFFFFFFFFul);
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
        public bool Equals(UGCUpdateHandle_t other) { return m_UGCUpdateHandle == other.m_UGCUpdateHandle; }
        public override bool Equals(object obj) { return obj is UGCUpdateHandle_t && Equals((UGCUpdateHandle_t)obj); }
        public override int GetHashCode() { return m_UGCUpdateHandle.GetHashCode(); }
        public static bool operator ==(UGCUpdateHandle_t a, UGCUpdateHandle_t b) { return a.Equals(b); }
        public static bool operator !=(UGCUpdateHandle_t a, UGCUpdateHandle_t b) { return !a.Equals(b); }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public static class SteamAPI
    {
        private static ulong nextCall = 1;
        private static readonly Dictionary<ulong, EResult> finished = new Dictionary<ulong, EResult>();
        private static readonly List<Action> pending = new List<Action>();

        /// <summary>No Steam client runs here, so the API does not start.</summary>
        public static bool Init() { return false; }

        public static bool IsSteamRunning() { return false; }

        /// <summary>Hands each finished request's result to the call result waiting for it.</summary>
        public static void RunCallbacks()
        {
            Action[] due;
            lock (pending)
            {
                due = pending.ToArray();
                pending.Clear();
            }
            foreach (Action a in due)
                a();
        }

        /// <summary>Starts a request; without a logged-on user it finishes as not logged on.</summary>
        internal static SteamAPICall_t Request()
        {
            lock (pending)
            {
                ulong id = nextCall++;
                finished[id] = EResult.k_EResultNotLoggedOn;
                return new SteamAPICall_t(id);
            }
        }

        internal static void Deliver(SteamAPICall_t call, Action<EResult, bool> handler)
        {
            lock (pending)
            {
                EResult result;
                bool known = finished.TryGetValue(call.m_SteamAPICall, out result);
                finished.Remove(call.m_SteamAPICall);
                pending.Add(() => handler(result, !known));
            }
        }
    }

    /// <summary>Waits for one request and calls its handler from SteamAPI.RunCallbacks.</summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate func;

        private CallResult(APIDispatchDelegate func) { this.func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

        /// <summary>
        /// Steamworks.NET keeps a func passed to Set as the delegate for later calls and drops any
        /// request this CallResult was still waiting for. This stub uses the func for this one call
        /// only and queues every Set, so two Sets before RunCallbacks both reach their handlers.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            APIDispatchDelegate handler = func ?? this.func;
            SteamAPI.Deliver(hAPICall, (result, ioFailure) =>
            {
                // Only m_eResult of the two workshop result structs is filled here. Any other T
                // reaches the handler as its default value, where Steam fills the struct from the
                // finished request.
                object param = default(T);
                if (param is CreateItemResult_t)
                    param = new CreateItemResult_t { m_eResult = result };
                else if (param is SubmitItemUpdateResult_t)
                    param = new SubmitItemUpdateResult_t { m_eResult = result };
                if (handler != null)
                    handler((T)param, ioFailure);
            });
        }
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems() { return 0; }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = null;
            punTimeStamp = 0;
            return false;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPI.Request(); }

        /// <summary>No update can start without a logged-on user.</summary>
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) { return false; }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) { return false; }
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPI.Request(); }

        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
            return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }
    }

    public static class SteamFriends
    {
        public static int GetClanCount() { return 0; }

        public static CSteamID GetClanByIndex(int iClan) { throw new IndexOutOfRangeException("No Steam groups without a Steam client."); }

        /// <summary>There is no overlay without a Steam client.</summary>
        public static void ActivateGameOverlayToWebPage(string pchURL) { }
    }
}
