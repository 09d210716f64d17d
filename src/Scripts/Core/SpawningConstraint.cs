using System;
using UnityEngine;

namespace PuzzleCore {

    [Serializable]
    public struct SpawningConstraint : ISerializationCallbackReceiver {
        string _definition;
        string _configuration;

        public string entityConfig; // editable e.g. in prefabs
        public int min;
        public int max;

        [NonSerialized]
        public int totalLeftToSpawn;
        [NonSerialized]
        public bool useTotalLeftToSpawn;

        public string definition {
            get { return _definition; }
            set {
                _definition = value;
                entityConfig = definition + configuration;
            }
        }
        public string configuration {
            get { return _configuration; }
            set {
                _configuration = value;
                entityConfig = definition + configuration;
            }
        }
        public bool HasAlreadySpawnedTotal { get { return useTotalLeftToSpawn && !(totalLeftToSpawn > 0); } }

        public bool IsValid { get { return definition != null; } }

        // Unity/JsonUtility has no proper support for serializaiton of properties,
        // so we have to copy the original properites to the fields used for serialization.
        public void OnBeforeSerialize() {
            entityConfig = definition + configuration;
        }

        // Unity/JsonUtility has no proper support for serializaiton of properties,
        // so we have to set up the original properties from the fields used for serialization
        public void OnAfterDeserialize() {
            if (entityConfig != null) {
                _definition = entityConfig.Length > 0 ? entityConfig.Substring(0, 1) : null;
                _configuration = entityConfig.Length > 1 ? entityConfig.Substring(1) : null;
            }
        }
    }
}
