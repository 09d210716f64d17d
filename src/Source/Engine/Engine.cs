/*
 * Keeps the puzzle core's clock, its two seeded randoms and the per-frame pump, and makes a round
 * repeatable by recording or replaying its inputs. Awake makes the first Engine the only instance
 * and picks record or playback from the saved prefs. CreateNewStream then begins a round by
 * writing or reading a header of format version, level, seeds and start time. Each Update takes
 * the frame's touches and time from the device (writing them when recording), from the stream in
 * playback, or from nothing while loading. It then advances the clock and runs UpdateManager and
 * EngineCoroutines. CloseStream runs before each new stream and on destroy, and saves a recording
 * marked for saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PuzzleCore
{
    /// <summary>The puzzle core's engine, on the "Engine" prefab: its clock and seeded randoms, the per-frame pump of
    /// the updatables and engine coroutines, and the event stream that records a round (seeds, frame times, touches
    /// and the data written between them) or plays a recorded one back.</summary>
    public class Engine : MonoBehaviour
    {
        /// <summary>
        /// Written first in every recorded stream; playback reads the stream's own version into
        /// playbackFormatVersion.
        /// </summary>
        public const int FormatVersion = 5;

        public static Engine instance;
        public static float time;
        public static float deltaTime;
        public static double epochTime;
        /// <summary>
        /// Seeded with 0 until a stream starts; CreateNewStream reseeds both randoms from recorded
        /// or fresh seeds, so a replay draws the same numbers.
        /// </summary>
        public static System.Random logicRandom = new System.Random(0);
        public static System.Random viewRandom = new System.Random(0);

        /// <summary>
        /// While set, Update neither reads nor writes a frame and counts zero time, so loading time
        /// never enters the stream.
        /// </summary>
        static bool streamDisabledForLoading;
        static double startEpochTime;

        // The state of the running stream, none of it set on the prefab.
        [NonSerialized] public EnginePrefs enginePrefs;
        [NonSerialized] public EventStreamAction eventStreamAction;
        [NonSerialized] public TimelineInstance timeline = new TimelineInstance();
        [NonSerialized] public BinaryWriter writer;
        [NonSerialized] public BinaryReader reader;
        [NonSerialized] public int playbackFormatVersion = FormatVersion;
        [NonSerialized] public bool saveStream;
        [NonSerialized] public EventStreamInputModule inputModule;
        [NonSerialized] public int logicSeed;

        /// <summary>
        /// The memory buffer behind writer; SaveStream and ShareCurrentStream copy their bytes out
        /// of it.
        /// </summary>
        MemoryStream recording;

        public static bool isPlayback
        {
            get { return instance != null && instance.eventStreamAction == EventStreamAction.Playback; }
        }

        void Awake()
        {
            // A later Engine disables itself before destroying itself, so its Update does not run
            // in the frame before the destroy takes effect.
            if (instance != null && instance != this)
            {
                enabled = false;
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            var prefs = PlayerPrefs.GetString(EnginePrefs.EnginePrefsKey);
            // Missing or empty prefs give the defaults; without recordMode the engine starts in
            // playback.
            enginePrefs = string.IsNullOrEmpty(prefs) ? new EnginePrefs() : JsonUtility.FromJson<EnginePrefs>(prefs);
            eventStreamAction = enginePrefs.recordMode ? EventStreamAction.Record : EventStreamAction.Playback;
            if (enginePrefs.recordMode) writer = new BinaryWriter(recording = new MemoryStream());
            if (GetComponent<EventSystem>() == null) gameObject.AddComponent<EventSystem>();
            inputModule = GetComponent<EventStreamInputModule>();
            if (inputModule == null) inputModule = gameObject.AddComponent<EventStreamInputModule>();
            // Seconds since the Unix epoch, in UTC.
            startEpochTime = epochTime = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                CloseStream();
                instance = null;
            }
        }

        void Update()
        {
            float frameTime = Time.deltaTime;
            if (streamDisabledForLoading)
            {
                TouchInput.touches.Clear();
                frameTime = 0f;
            }
            else if (reader != null)
            {
                // The recorded frame time replaces the device's, so game time advances exactly as
                // it did when recorded.
                frameTime = ReadFrame();
            }
            else
            {
                TouchInput.ReadDevice();
                if (writer != null) WriteFrame(frameTime);
            }

            // For example, a 0.016 s frame with timeScale 2 advances time by 0.032. epochTime
            // follows the start time from the stream header, so replays see the recorded clock.
            deltaTime = frameTime * enginePrefs.timeScale;
            time += deltaTime;
            epochTime = startEpochTime + time;

            // Runs after the clock and touches are set, so updatables and engine coroutines see
            // this frame's values.
            UpdateManager.Update();
            EngineCoroutines.Update();
        }

        /// <summary>Starts the event stream of a round: records (or, in playback, reads) the level, the seeds of the
        /// randoms and the start time, and restarts the clock. Returns the level, which in playback is the recorded one.</summary>
        public int CreateNewStream(int level, bool saveToFile = true)
        {
            // Saves the previous round's recording, if it is to be saved, before the buffers are
            // replaced.
            CloseStream();
            time = 0f;
            deltaTime = 0f;
            // When no playback file is found, this falls through to recording a new stream.
            if (eventStreamAction == EventStreamAction.Playback && OpenPlayback())
            {
                playbackFormatVersion = reader.ReadInt32();
                level = reader.ReadInt32();
                logicSeed = reader.ReadInt32();
                logicRandom = new System.Random(logicSeed);
                viewRandom = new System.Random(reader.ReadInt32());
                epochTime = startEpochTime = reader.ReadDouble();
                return level;
            }

            eventStreamAction = EventStreamAction.Record;
            saveStream = saveToFile;
            recording = new MemoryStream();
            writer = new BinaryWriter(recording);
            // An unseeded Random picks both seeds, which are written to the header so a replay can
            // rebuild both randoms.
            var seeds = new System.Random();
            logicSeed = seeds.Next();
            var viewSeed = seeds.Next();
            startEpochTime = epochTime = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            writer.Write(FormatVersion);
            writer.Write(level);
            writer.Write(logicSeed);
            writer.Write(viewSeed);
            writer.Write(startEpochTime);
            logicRandom = new System.Random(logicSeed);
            viewRandom = new System.Random(viewSeed);
            playbackFormatVersion = FormatVersion;
            timeline.Clear();
            timeline.startTimestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // Gives, for example, EventStreams/level3_<timestamp>.stream under the persistent data
            // folder.
            timeline.path = Path.Combine(Application.persistentDataPath, "EventStreams",
                "level" + level + "_" + timeline.startTimestamp + ".stream");
            return level;
        }

        bool OpenPlayback()
        {
            // A path from the prefs wins; otherwise the stream last recorded or played is
            // replayed.
            var path = !string.IsNullOrEmpty(enginePrefs.playbackPath) ? enginePrefs.playbackPath : timeline.path;
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                Log.Error("Event stream to play back not found: " + path);
                return false;
            }
            timeline.path = path;
            // The whole file is held in memory, so ShareCurrentStream can get its bytes back from
            // the reader.
            reader = new BinaryReader(new MemoryStream(System.IO.File.ReadAllBytes(path)));
            return true;
        }

        /// <summary>Writes the recorded stream to <c>timeline.path</c> if this stream is to be saved.</summary>
        public void SaveStream()
        {
            // Rounds started with saveToFile false, and playback, write nothing.
            if (writer == null || !saveStream)
            {
                return;
            }
            writer.Flush();
            Directory.CreateDirectory(Path.GetDirectoryName(timeline.path));
            System.IO.File.WriteAllBytes(timeline.path, recording.ToArray());
        }

        /// <summary>Uploads the current stream; yields its URL, or null when the upload failed.</summary>
        public IEnumerator<string> ShareCurrentStream()
        {
            byte[] bytes;
            if (writer != null)
            {
                writer.Flush();
                bytes = recording.ToArray();
            }
            else
            {
                // In playback this shares the played file; with no stream at all it shares an
                // empty one.
                bytes = reader != null ? ((MemoryStream)reader.BaseStream).ToArray() : new byte[0];
            }
            return Uploader.UploadAndGetUrl(bytes, Path.GetFileName(timeline.path ?? "stream"));
        }

        public static void DisableEventStreamForLoading()
        {
            streamDisabledForLoading = true;
        }

        public static void EnableEventStreamAfterLoading()
        {
            streamDisabledForLoading = false;
        }

        public static bool LogAssert(bool condition, string message)
        {
            if (!condition)
            {
                Log.Error("Assertion failed: " + message);
            }
            // Returns the condition so callers can use the check in an if.
            return condition;
        }

        public static void LogException(string message)
        {
            Log.Exception(new Exception(message));
        }

        void CloseStream()
        {
            if (writer != null && saveStream)
            {
                SaveStream();
            }
            // From here on, frames come from the device and are not written until CreateNewStream
            // opens a new stream.
            writer = null;
            recording = null;
            reader = null;
        }

        // A frame: each touch as [float.MinValue][type | index << 4][payload], then the frame's time as a float.
        void WriteFrame(float frameTime)
        {
            for (var i = 0; i < TouchInput.touches.Count; i++)
            {
                var touch = TouchInput.touches[i];
                writer.Write(float.MinValue);
                // Low 4 bits are the event type, high 4 bits the touch index capped at 15. For
                // example, index 2 gives 32, and index 20 gives 240.
                writer.Write((byte)((int)EventType.Touch + (Math.Min(i, 15) << 4)));
                writer.Write(touch.id);
                writer.Write(touch.position.x);
                writer.Write(touch.position.y);
                writer.Write(touch.scrollDelta.x);
                writer.Write(touch.scrollDelta.y);
                writer.Write((byte)touch.phase);
            }
            // The frame time ends the frame. As a frame delta it is never float.MinValue, so the
            // reader can tell it from a touch marker.
            writer.Write(frameTime);
        }

        float ReadFrame()
        {
            TouchInput.touches.Clear();
            try
            {
                while (true)
                {
                    // Each float.MinValue announces a touch; the first other float is the frame
                    // time.
                    var value = reader.ReadSingle();
                    if (value != float.MinValue)
                    {
                        return value;
                    }
                    var header = reader.ReadByte();
                    if ((EventType)(header & 15) == EventType.Touch)
                    {
                        // The initializer reads the fields in the order WriteFrame wrote them: id,
                        // position, scroll delta, phase. The index bits of the header are not
                        // used.
                        TouchInput.touches.Add(new TouchItem
                        {
                            id = reader.ReadInt32(),
                            position = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                            scrollDelta = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                            phase = (TouchPhase)reader.ReadByte()
                        });
                    }
                }
            }
            catch (EndOfStreamException)
            {
                Log.Info("Event stream played back to its end");
                // Dropping the reader makes later frames read the device. This frame uses the real
                // frame time.
                reader = null;
                return Time.deltaTime;
            }
        }
    }
}
