/*
 * Holds each config section in a public field and finds a section by its type. The static
 * constructor maps the type of every public instance field to that field's FieldInfo. GetConfig<T>
 * then needs only one reflection read, and Validate returns false on the first section that is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application {
	[Serializable]
	public class SBSConfigsHolder {
		[UsedImplicitly]
		public GeneralConfig general;

		[UsedImplicitly]
		public ErrorWhitelistConfig error_whitelist;

		[UsedImplicitly]
		public BoostersConfig boosters;

		[UsedImplicitly]
		public VideoAdsConfig video_ads;

		private static readonly Dictionary<Type, FieldInfo> _accessors;

		static SBSConfigsHolder() {
			_accessors = new Dictionary<Type, FieldInfo>();
			var fields = typeof(SBSConfigsHolder).GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (var fieldInfo in fields) {
				// Dictionary.Add throws on a duplicate key. Two public fields of the same type
				// would therefore make the type initializer fail.
				_accessors.Add(fieldInfo.FieldType, fieldInfo);
			}
		}

		public T GetConfig<T>() where T : IConfig {
			var type = typeof(T);
			// The dictionary indexer throws KeyNotFoundException when T is not the exact type of a
			// field here.
			return (T) _accessors[type].GetValue(this);
		}

		public bool Validate() {
			foreach (var kv in _accessors) {
				if (kv.Value.GetValue(this) == null) {
					SBDebug.LogWarning("Config validation failed. Null for: " + kv.Key);
					return false;
				}
			}
			return true;
		}
	}
}
