/*
 * Records log lines as time-stamped items grouped into named layers, with marks, for one recorded
 * session. Items can be written to and read from a binary stream, where each class reads its
 * fields in the same order its Write emits them. Items can also go through Unity serialization,
 * where the layer dictionary is turned into a list and back. During playback, CheckForDeterminism
 * compares each new log against the recorded item at the same position in its layer and collects a
 * warning for each mismatch.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;
using EventType = PuzzleCore.EventType;

namespace PuzzleCore
{
	[System.Serializable]
    public class TimelineInstance : ISerializationCallbackReceiver
	{
	    public float startTime;
	    public float endTime;
	    public string startTimestamp;
	    public string endTimestamp;
	    public string path;
	    public string url;

		/// <summary>
		/// Keyed by layer name, and each layer's own name equals its key, because both AddItem and
		/// the binary reader store layers under their name.
		/// </summary>
		public Dictionary<string, TimelineLayer> layers = new Dictionary<string, TimelineLayer>();
	    public List<TimelineMark> marks = new List<TimelineMark>();

        /// <summary>
        /// Not serialized; only CheckForDeterminism adds to it, and the binary reader empties it.
        /// </summary>
        [NonSerialized]
        public List<string> nonDeterminismWarnings = new List<string>();

        public TimelineInstance() {
        }

        /// <summary>
        /// The four header fields are read in the order Write emits them. If two layers share a
        /// name, the one read last replaces the earlier one.
        /// </summary>
        public TimelineInstance(BinaryReader reader, int formatVersion) {
            startTimestamp = reader.ReadString();
            endTimestamp = reader.ReadString();
            startTime = reader.ReadSingle();
            endTime = reader.ReadSingle();

            var layerCount = reader.ReadInt32();
            for (var i = 0; i < layerCount; ++i) {
                var l = new TimelineLayer(reader);
                layers[l.name] = l;    
            }

            var markCount = reader.ReadInt32();
            for (var i = 0; i < markCount; ++i) {
                marks.Add(new TimelineMark(reader));
            }

            nonDeterminismWarnings.Clear();
        }

        public void Write(BinaryWriter writer) {
            writer.Write(startTimestamp);
            // The end-timestamp slot gets the current local clock as a string, not endTimestamp.
            // Reading the data back therefore gives the save time as endTimestamp.
            // BinaryWriter.Write(string) throws on null, so startTimestamp must be set before this
            // call, because Clear sets it to null.
            writer.Write(DateTime.Now.ToString());
            writer.Write(startTime);
            writer.Write(endTime);
            writer.Write(layers.Count);
            foreach (var layer in layers.Values) {
                layer.Write(writer);
            }

            writer.Write(marks.Count);
            foreach (var mark in marks) {
                mark.Write(writer);
            }
        }


		/// <summary>
		/// A layer is created on first use of its name. The item's time is Engine.time at the
		/// moment of the call.
		/// </summary>
		public void AddItem(LogColor color, string layerName, string text, string description)
        {
            TimelineLayer layer;
            if (!layers.TryGetValue(layerName, out layer)) {
                layers[layerName] = layer = new TimelineLayer {name = layerName};
            }

            layer.timeObjects.Add(new TimeObject {
                text = text, 
                description = description,
                time = Engine.time,
                color = color
            });
        }

        public void Clear() {
            layers.Clear();
            startTime = 0;
            endTime = 0;
            startTimestamp = null;
            endTimestamp = null;
        }

        /// <summary>
        /// Unity cannot serialize a Dictionary, so OnBeforeSerialize copies the layers into this
        /// list and OnAfterDeserialize rebuilds the dictionary from it.
        /// </summary>
        [SerializeField]
        List<TimelineLayer> layersSerialized;

        public void OnBeforeSerialize() {
            layersSerialized = layers.Values.ToList();
        }

        public void OnAfterDeserialize() {
            // ToDictionary throws on a duplicate or null layer name. The list is emptied afterward
            // so it does not hold a second copy of the layers.
            layers = layersSerialized.ToDictionary(x => x.name);
            layersSerialized.Clear();
        }

        /// <summary>
        /// Each call checks the recorded item at the layer's playbackLogCount cursor and then
        /// advances the cursor. For example, with a recorded time of 1.50, a log at 1.52 differs by
        /// 0.02 and passes, while a log at 1.54 differs by 0.04, is over the 0.03 tolerance, and
        /// adds a warning. Calls for an unknown layer, or after every recorded item has been
        /// matched, add no warning.
        /// </summary>
        public void CheckForDeterminism(LogColor color, string layer, string text, string description)
        {
            if (layers.ContainsKey(layer)) {
                var timelineLayer = layers[layer];
                
                if (timelineLayer.playbackLogCount < timelineLayer.timeObjects.Count) {
                    var obj = timelineLayer.timeObjects[timelineLayer.playbackLogCount];
                    if (obj.description != description || obj.text != text ||
                        Math.Abs(obj.time - Engine.time) > 0.03f) {
                        nonDeterminismWarnings.Add("Log mismatch" +
                                       "\nexpected: " + obj +
                                       "\nreceived:  " + string.Format("time: {0}, text: {1}, description: {2}", Engine.time, text, description) +
                                       "\nstacktrace:\n" + new System.Diagnostics.StackTrace(3) + "\n");
                    }

                    timelineLayer.playbackLogCount++;
                }
            }
        }
    }

	[System.Serializable]
	public class TimelineLayer
    {
	    public string name;
	    public List<TimeObject> timeObjects = new List<TimeObject>();

	    /// <summary>
	    /// Not serialized, so it starts at zero for each layer that is loaded or created.
	    /// </summary>
	    [NonSerialized]
		public int playbackLogCount;

	    public TimelineLayer() {
	    }

        /// <summary>
        /// Reads the name, then the item count, then that many items, matching Write.
        /// </summary>
        public TimelineLayer(BinaryReader reader) {
            name = reader.ReadString();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i) {
                timeObjects.Add(new TimeObject(reader));
            }
        }

        public void Write(BinaryWriter writer) {
            writer.Write(name);
            writer.Write(timeObjects.Count);
            foreach (var obj in timeObjects) {
                obj.Write(writer);
			}
       }
	}
       
	[System.Serializable]
	public class TimeObject
	{
		public float time;
		public string text;
		public string description = string.Empty;
		public LogColor color;

	    public TimeObject() {
	    }

        /// <summary>
        /// Reads time, text, the colour as an int, then description, which is the order Write uses.
        /// </summary>
        public TimeObject(BinaryReader reader) {
			time = reader.ReadSingle();
            text = reader.ReadString();
            color = (LogColor)reader.ReadInt32();
			description = reader.ReadString();
		   }

		/// <summary>
		/// Built once, from text as it is on first access; later changes to text do not reach the
		/// cached content.
		/// </summary>
		GUIContent _textGUIContent;
		public GUIContent textGUIContent { get { return _textGUIContent ?? (_textGUIContent = new GUIContent(text)); } }

        public void Write(BinaryWriter writer) {
			writer.Write(time);
			writer.Write(text);
			writer.Write((int)color);
			writer.Write(description);
        }

        public override string ToString() {
            return string.Format("time: {0}, text: {1}, description: {2}", time, text, description);
        }
    }

	[System.Serializable]
	public class TimelineMark
	{
		public enum Type
		{
			Fastforward,
			Breakpoint,
			Note
		}

		public Type type;
		public float time;
		public string text = string.Empty;

		/// <summary>
		/// Neither serialized nor part of the binary form, so it is false on every loaded mark.
		/// </summary>
		[NonSerialized]
		public bool consumed;

        public TimelineMark() {
	    }
            
        /// <summary>
        /// Reads the type as an int, then time, then text, matching Write.
        /// </summary>
        public TimelineMark(BinaryReader reader) {
            type = (Type)reader.ReadInt32();
            time = reader.ReadSingle();
            text = reader.ReadString();
        }

        public void Write(BinaryWriter writer) {
            writer.Write((int)type);
			writer.Write(time);
            writer.Write(text);
        }
    }
}
