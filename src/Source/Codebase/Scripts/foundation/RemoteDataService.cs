/*
 * Keeps a subclass-defined data type in step with a remote key-value bucket. Init must run first,
 * because both routines use the store it assigns. A read runs only when the server is flagged as
 * having unmerged data and no pending copy is stored. The read stores a server payload that TData
 * can parse as a pending copy in PlayerPrefs, so the copy survives restarts. SwitchToPendingData
 * later merges that copy into local data and deletes it. Writes send local data with a merge
 * callback, and boolean flags allow at most one read and one write in flight.
 */
using System;
using System.Collections;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Core.Data;
using Alsanor.Core.Exceptions.Network;
using Alsanor.Services;
using Alsanor.Services.KeyValueStore;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>
    /// TData is a reference type, so DataFromFormatVersionedData can return null, which
    /// CanDeserialize treats as unreadable data.
    /// </summary>
    public abstract class RemoteDataService<TData> where TData : class, IConvertibleToFormatVersionedData
    {
        [Inject]
        protected ICoroutineRunner _coroutineRunner;

        private bool _isSetup;
        private ISbsKeyValueStore _remoteStore;
        private bool _isFetchingFromServer;
        private bool _isWritingToServer;

        /// <summary>
        /// Set by MarkDataAsUnfetched and at the start of each successful read. Cleared when a
        /// server payload is unusable or after SwitchToPendingData merges it.
        /// </summary>
        protected bool _doesServerHaveUnmergedData;

        // * store the fetched data in PlayerPrefs, instead of in memory, which persists across game loads
        // * if no data in PlayerPrefs (either first fetch or already merged), then the next fetch will wait for a server call

        private const string FETCHED_PENDING_DATA_PREFIX = "FETCHED_PENDING_SERVER_DATA_";

        private string PlayerPrefsKeyForUnmergedServerData
        {
            // GetType returns the runtime subclass, so each concrete service stores its pending
            // copy under its own key.
            get { return FETCHED_PENDING_DATA_PREFIX + this.GetType().ToString(); }
        }

        private IFormatVersionedData GetFetchedPendingData()
        {
            // A null default lets a missing key be told apart from stored text.
            var serializedData = PlayerPrefs.GetString(PlayerPrefsKeyForUnmergedServerData, null);
            if (serializedData != null)
            {
                var deserialized = FormatVersionedData.Deserialize(serializedData);
                // Stored text is checked again on every read, so a payload the current TData
                // cannot parse counts as no pending data instead of failing later in a merge.
                if (deserialized != null && deserialized.Data != null && CanDeserialize(deserialized))
                {
                    return deserialized;
                }
            }

            return null;
        }

        private void SetFetchedPendingData(IFormatVersionedData value)
        {
            if (value == null)
            {
                PlayerPrefs.DeleteKey(PlayerPrefsKeyForUnmergedServerData);
            }
            else
            {
                var serialized = FormatVersionedData.Serialize(value);
                PlayerPrefs.SetString(PlayerPrefsKeyForUnmergedServerData, serialized);
            }

            // Saving at once makes the new copy, or its deletion, persist even if the app quits
            // before the next save.
            PlayerPrefs.Save();
        }

        protected abstract bool HasLocalData();
        protected abstract void SetLocalData(TData localData);
        protected abstract IFormatVersionedData GetLocalData();

        protected abstract string SbsBucketName { get; }
        protected abstract bool IsDataNewerThanSupported(IFormatVersionedData sbsData);

        // read
        protected abstract TData DataFromFormatVersionedData(IFormatVersionedData sbsData);
        protected abstract IFormatVersionedData MergeLocalDataWithPendingServerData(IFormatVersionedData myData, IFormatVersionedData serverData);

        // write
        protected abstract IFormatVersionedData WriteDataMergeHandler(IFormatVersionedData myData, IFormatVersionedData serverData);

        // Init
        public void Init()
        {
            if (!_isSetup)
            {
                _remoteStore = Alsanor.Services.SBS.SBS.KeyValueStore;
                _isSetup = true;
            }
        }

        public bool IsFetching()
        {
            return _isFetchingFromServer;
        }

        public void MarkDataAsUnfetched()
        {
            _doesServerHaveUnmergedData = true;
        }

        public bool FetchIfServerHasUnmergedData()
        {
            // An unmerged pending copy blocks refetching. The method returns true even when
            // ReadDataFromServer then returns early because the user is not authenticated or a
            // read is already running.
            if (_doesServerHaveUnmergedData && GetFetchedPendingData() == null)
            {
                ReadDataFromServer();
                return true;
            }

            return false;
        }

        // * DataReadService
        void ReadDataFromServer()
        {
            if (!SbsService.IsAuthenticated())
            {
                return;
            }

            // for now, we're only going to support one active fetch call at a time to simplify the logic
            if (_isFetchingFromServer)
            {
                return;
            }

            // Set before the coroutine starts and cleared in both the success and failure
            // callbacks.
            _isFetchingFromServer = true;
            _coroutineRunner.StartRoutine(ReadDataFromServerRoutine());
        }

        IEnumerator ReadDataFromServerRoutine()
        {
            yield return _remoteStore.ReadFromBucket(SbsBucketName).ContinueWith(sbsReadResult =>
            {
                // done fetching
                _isFetchingFromServer = false;

                // default to true until we parse the data from the server
                _doesServerHaveUnmergedData = true;

                var convertedData = new FormatVersionedData(sbsReadResult.Data);

                // An unusable payload clears the flag, so FetchIfServerHasUnmergedData stops
                // requesting it until MarkDataAsUnfetched runs again. A usable payload leaves the
                // flag true until the merge.
                if (convertedData == null || IsDataNewerThanSupported(convertedData) || !CanDeserialize(convertedData))
                {
                    _doesServerHaveUnmergedData = false;
                }
                else
                {
                    // store the pending data as the response from the server
                    SetFetchedPendingData(convertedData);
                }
            }).Catch(ex =>
            {
                _isFetchingFromServer = false;
                SBDebug.AddBreadcrumb("Read promise failed");
                // SbsNetworkingRequestFailedException only leaves a breadcrumb, while other
                // exceptions are logged as errors. The unmerged flag keeps its value, so a later
                // fetch can retry.
                if (ex != null && (ex as SbsNetworkingRequestFailedException) == null)
                {
                    SBDebug.LogError(ex, "Error in RemoteDataService ReadDataFromServerRoutine");
                }
            });
        }

        bool CanDeserialize(IFormatVersionedData data)
        {
            var canDeserialize = true;

            var dataPrefix = string.Empty;
            if (data.Data != null)
            {
                // Only up to five leading characters go into warnings: data of length 3 logs all
                // 3, and data of length 40 logs 5.
                var length = Math.Min(data.Data.Length, 5);
                dataPrefix = data.Data.Substring(0, length);
            }

            try
            {
                // The real conversion is attempted, and both a null result and a thrown exception
                // count as failure.
                var deserializedData = DataFromFormatVersionedData(data);
                if (deserializedData == null)
                {
                    canDeserialize = false;
                    SBDebug.LogWarning("Cannot deserialize (1) " + typeof(TData).Name, string.Empty + dataPrefix);
                }
            }
            catch (Exception e)
            {
                canDeserialize = false;
                SBDebug.LogWarning("Cannot deserialize (2) " + typeof(TData).Name, string.Empty + dataPrefix + " - " + e);
            }

            return canDeserialize;
        }

        public bool SwitchToPendingData()
        {
            var serverData = GetFetchedPendingData();
            if (serverData != null)
            {
                var myData = GetLocalData();
                // Local data is passed first and the server copy second. The result is converted
                // and stored locally before the pending copy is deleted, so an exception in the
                // merge or conversion leaves the copy for a later attempt.
                var newData = MergeLocalDataWithPendingServerData(myData, serverData);

                var typedData = DataFromFormatVersionedData(newData);
                SetLocalData(typedData);

                SetFetchedPendingData(null);
                _doesServerHaveUnmergedData = false;

                return true;
            }

            return false;
        }

        // * DataWriteService
        public void WriteDataToServer()
        {
            if (!SbsService.IsAuthenticated())
            {
                return;
            }

            // With no local data there is nothing to send, so no routine starts and the write flag
            // stays false.
            if (!HasLocalData())
            {
                return;
            }

            // for now, we're only going to support one active write call at a time to simplify the logic
            if (_isWritingToServer)
            {
                return;
            }

            _isWritingToServer = true;
            _coroutineRunner.StartRoutine(WriteDataToServerRoutine());
        }

        IEnumerator WriteDataToServerRoutine()
        {
            // Local data is captured when the routine starts, so changes made while the request is
            // running are not part of this write.
            var sbsData = GetLocalData();

            yield return
                _remoteStore.WriteJsonToBucket(SbsBucketName, sbsData.Data, sbsData.FormatVersion, SbsDataWriteDataMergeHandler).ContinueWith(
                    (writeResult) =>
                    {
                        // done
                        _isWritingToServer = false;

                        // A successful write triggers a read only while the server is still
                        // flagged as having unmerged data; ReadDataFromServer skips it if a read
                        // is already running.
                        if (_doesServerHaveUnmergedData)
                        {
                            ReadDataFromServer();
                        }
                    })
                    .Catch(ex =>
                    {
                        _isWritingToServer = false;
                        SBDebug.AddBreadcrumb("WriteDataToServer failed");
                        if (ex != null && (ex as SbsNetworkingRequestFailedException) == null)
                        {
                            SBDebug.LogError(ex, "Error in RemoteDataService during WriteDataToServerRoutine");
                        }
                    }
                );
        }

        private ISbsData SbsDataWriteDataMergeHandler(ISbsData myData, ISbsData serverData)
        {
            // Adapts the store's ISbsData merge callback to the subclass's handler by wrapping
            // both inputs in FormatVersionedData and wrapping the merged result again.
            return new FormatVersionedData(WriteDataMergeHandler(new FormatVersionedData(myData), new FormatVersionedData(serverData)));
        }
    }
}
