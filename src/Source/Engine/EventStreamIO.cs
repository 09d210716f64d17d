/*
 * Records and plays back input and file reads through the Engine's binary writer and reader. While
 * recording, file contents and existence checks are written to the stream; during playback the
 * same values are read back instead of touching the disk, so the calls must happen in the same
 * order as when they were recorded. EventStreamInput is the base for input sources that record and
 * replay their own events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.IO;

namespace PuzzleCore
{
    abstract class EventStreamInput
    {
        protected Engine engine;

        abstract public void Record(BinaryWriter stream);
        abstract public void Playback(EventType type, int index, BinaryReader stream);

        public EventStreamInput() {
            engine = UnityEngine.Object.FindObjectOfType<Engine>();
        }

        virtual public void Clear()
        {
        }

        protected void WriteEventHeader(BinaryWriter stream, int frame, EventType type, int index)
        {
            // A float.MinValue marker precedes each event; the next byte packs type in the low
            // four bits and index in the high four, e.g. type 3 with index 2 gives 35, so both
            // must stay below 16.
            stream.Write(float.MinValue);
            stream.Write((byte)((int)type + (index << 4)));
        }
    }

    public class File
    {
        public static List<string> content = new List<string>();

        static public string ReadAllText(string path)
        {
            if (Engine.instance == null)
            {
                return System.IO.File.ReadAllText(path);
            }

            var s = string.Empty;
            if (Engine.instance.writer != null)
            {
                try
                {
                    s = System.IO.File.ReadAllText(path);
                }
                catch (Exception err)
                {
                    // Recording stores an empty string for an unreadable file, so playback returns
                    // the same empty content.
                    s = string.Empty;
                    Log.Warning("Failed to load " + path + " " + err);
                }

                Engine.instance.writer.Write(s);
            }
            else if (Engine.instance.reader != null)
            {
                // The path is ignored; the content comes from the recording.
                s = Engine.instance.reader.ReadString();
            }
            return s;
        }

        static public void WriteAllText(string path, string content)
        {
            // Writes and deletes go straight to disk and are not recorded.
            System.IO.File.WriteAllText(path, content);
        }

        static public void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        static public bool Exists(string path)
        {
            if (Engine.instance.writer != null)
            {
                var isExist = System.IO.File.Exists(path);
                Engine.instance.writer.Write(isExist);
                return isExist;
            }
            else if (Engine.instance.reader != null)
            {
                // for backward compatibility with recordings that did not store the result
                if (Engine.instance.playbackFormatVersion < 5) {
                    return true;
                }
                return Engine.instance.reader.ReadBoolean();
            }
            return System.IO.File.Exists(path);
        }
    }
    public class TouchItem
    {
        public int id;
        public Vector2 position;
        public Vector2 scrollDelta;
        public TouchPhase phase;

        public override string ToString() {
            return string.Format("{0} {1} ({2})", phase, position, id);
        }
    }
}
