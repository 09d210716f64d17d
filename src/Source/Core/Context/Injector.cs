/*
 * Provides field injection by reflection: fields marked Inject are filled with objects resolved by
 * type, and resolved objects are cached. Static Injector calls all forward to one shared
 * StandardInjector. That injector maps bound keys to implementation types, reuses cached objects,
 * searches loaded scenes for Behaviour types, and constructs other types with their parameterless
 * constructor. Behaviour fields that cannot be resolved yet are retried on each scene load.
 * TimeslicedInjector can collect types first and inject them later across frames within a time
 * budget. Model and View inject themselves on construction or Awake.
 */
using System.Reflection;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

namespace PuzzleCore
{

    [AttributeUsageAttribute(AttributeTargets.Method)]
    public class PriorityAttribute : System.Attribute
    {
        public int value;
        public PriorityAttribute(int value)
        {
            this.value = value;
        }
    }

    [AttributeUsageAttribute(AttributeTargets.Method)]
    public class DefaultAttribute : System.Attribute
    {
        public object value;
        public DefaultAttribute(object value)
        {
            this.value = value;
        }
    }

    public class Injector
    {
        const string NAMESPACE = "PuzzleCore.";

        /// <summary>
        /// Every static method forwards to this field, so assigning a different injector, such as a
        /// TimeslicedInjector, changes how all static calls behave.
        /// </summary>
        public static StandardInjector instance = new StandardInjector();

        public static void Inject(object obj)
        {
            instance.Inject(obj);
        }

        public static void Bind<Key, Value>()
        {
            instance.Bind(typeof(Key), typeof(Value));
        }

        public static Type GetBinding<Key>()
        {
            return instance.GetBinding(typeof(Key));
        }

        public static T Get<T>()
        {
            return (T)instance.Get(typeof(T));
        }

        public static object Get(Type type)
        {
            return instance.Get(type);
        }

        /// <summary>
        /// Resolves exactly as Get does, so it returns the cached instance when one exists rather
        /// than a new one.
        /// </summary>
        public static T Create<T>()
        {
            return (T)instance.Get(typeof(T));
        }

        public static T Set<T>(T value)
        {
            var type = typeof(T);
            return (T)instance.Set(type, value);
        }

        public static bool Has<T>()
        {
            return Has(typeof(T));
        }

        public static bool Has(Type t)
        {
            return instance.Has(t);
        }

        public static void Remove<T>()
        {
            instance.Remove(typeof(T));
        }

        public static void ClearLocals()
        {
            instance.ClearLocals();
        }

        public static void ClearAll()
        {
            instance.ClearAll();
        }
    }

    public class Inject : Attribute { }

    /// <summary>
    /// A type carrying this attribute is recorded by Set as global, and ClearLocals then keeps its
    /// cached object.
    /// </summary>
    public class Global : Attribute { }

    /// <summary>
    /// The instance is also cached under the given type, so a field of that type, often an
    /// interface, receives it.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class)]
    public class RegisterAs : Attribute
    {
        public Type type;
        public RegisterAs(Type type)
        {
            this.type = type;
        }
    }


    public static class InjectorHelper
    {
        private static List<Type> behavioursWithInjectFields = null;

        /// <summary>
        /// Injects behaviours that are created and used in Components,
        /// but are not seen by the engine because they are not instantated by engine finds.
        /// </summary>
        public static void ReinjectBehaviours()
        {
            // The list of Behaviour types that have Inject fields, including inherited ones, is
            // built on the first call and kept for later calls.
            if (behavioursWithInjectFields == null)
            {
                behavioursWithInjectFields = new List<Type>();

                Type[] allTypes = Assembly.GetExecutingAssembly().GetTypes();
                Type injectType = typeof(Inject);
                for (int i = 0; i < allTypes.Length; i++)
                {
                    Type t = allTypes[i];
                    if (t.IsSubclassOf(typeof(Behaviour)))
                    {
                        var fields = new List<FieldInfo>();
                        Injector.instance.FillFieldsList(t, fields);
                        for (int fi = 0; fi < fields.Count; fi++)
                        {
                            if (fields[fi].IsDefined(injectType, false))
                            {
                                behavioursWithInjectFields.Add(t);
                                break;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < behavioursWithInjectFields.Count; ++i)
            {
                // FindObjectsOfTypeAll also returns inactive objects and objects that are not in
                // any scene. The scene validity check skips the latter, so only objects in a
                // loaded scene are injected.
                var objs = Resources.FindObjectsOfTypeAll(behavioursWithInjectFields[i]);
                for (int oi=0; oi<objs.Length; ++oi)
                {
                    var behaviour = objs[oi] as Behaviour;
                    if (behaviour != null && !behaviour.gameObject.scene.IsValid())
                    {
                        continue;
                    }
                    Injector.Inject(objs[oi]);
                }
            }
        }
    }

	public class StandardInjector
	{		
		protected HashSet<Type> registerAsMonobehaviours;

		/// <summary>
		/// Records the RegisterAs target of every Behaviour subclass. IsBehaviour then treats those
		/// key types, such as interfaces, as objects to be found in a scene rather than
		/// constructed.
		/// </summary>
		public StandardInjector()
        {
            registerAsMonobehaviours = new HashSet<Type>();
            Type[] allTypes = Assembly.GetExecutingAssembly().GetTypes();
            for (int i = 0; i < allTypes.Length; i++)
            {
                Type type = allTypes[i];
                if (type.IsSubclassOf(typeof(Behaviour)))
                {
                    RegisterAs reg = Attribute.GetCustomAttribute(type, typeof(RegisterAs), false) as RegisterAs;
                    if (reg != null)
                    {
                        registerAsMonobehaviours.Add(reg.type);
                    }
                }
            }
        }

        protected readonly Type injectType = typeof(Inject);



		/// <summary>
		/// When true, scene lookups only search objects tagged "Injectable". When false, they
		/// search every root of every loaded scene and fall back to FindObjectOfType.
		/// </summary>
		public static bool useInjectableTag = true;

		/// <summary>
		/// The cache of resolved objects, keyed by implementation type when a binding applies.
		/// </summary>
		protected Dictionary<Type, object> objects = new Dictionary<Type, object>();
		protected HashSet<Type> globalTypes = new HashSet<Type>();
		protected Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();

		// behaviour that cannot be fulfilled will be stored here, and when a new scene loads, will be fulfilled
		protected Dictionary<Type, List<KeyValuePair<FieldInfo, object>>> behavioursToFulfillLater = new Dictionary<Type, List<KeyValuePair<FieldInfo, object>>>();

		public void Bind(Type key, Type value)
		{
			bindings[key] = value;
		}

		public Type GetBinding(Type key)
		{
			return bindings.ContainsKey(key) ? bindings[key] : null;
		}

		/// <summary>
		/// DeclaredOnly lists each type's own fields, and recursing into base types adds inherited
		/// private fields that GetFields would otherwise leave out. The recursion ends after
		/// System.Object, whose BaseType is null.
		/// </summary>
		public void FillFieldsList(Type t, List<FieldInfo> fields)
		{
			if (t == null)
			{
				return;
			}
			var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public;
            fields.AddRange(t.GetFields(flags));
			FillFieldsList(t.BaseType, fields);
		}

		public virtual void Inject(object obj)
		{
            var type = obj.GetType();

            var fields = new List<FieldInfo>();
            FillFieldsList(type, fields);
            InjectWithFields(obj, fields);
        }

        protected void InjectWithFields(object obj, List<FieldInfo> fields)
        {
            Type type = obj.GetType();

            // The object is cached under its own type, and under its RegisterAs type, before its
            // fields are resolved. In a cycle, a Model A with a field B whose Model constructor
            // asks for A receives this same A rather than constructing a second one. Objects are
            // stored directly here, not through Set, so a Global mark is only recorded when the
            // type passes through Set.
            var reg = Attribute.GetCustomAttribute(type, typeof(RegisterAs), false) as RegisterAs;
            if (reg != null)
            {
                objects[reg.type] = obj;
            }

            objects[type] = obj;

            foreach (FieldInfo info in fields)
            {
                if (info.IsDefined(injectType, false))
                {
                    // get type of the field we're injecting into
                    Type fieldType = info.FieldType;

                    // see if it is in the object list already
                    object o = Get(fieldType);

                    if (o != null)
                    {
                        // we already have created the instance
                        info.SetValue(obj, o);
                    }
                    else if (IsBehaviour(fieldType))
                    {
                        // we cant create the monobehaviour now (it will fail). So create it later when new scene loads
                        List<KeyValuePair<FieldInfo, object>> behaviourInfos;
                        if (!behavioursToFulfillLater.TryGetValue(fieldType, out behaviourInfos))
                        {
                            behaviourInfos = new List<KeyValuePair<FieldInfo, object>>();
                            behavioursToFulfillLater[fieldType] = behaviourInfos;
                            // remove just in case, then add as we dont want a memory leak if this collection gets large over time (from levelloaded)
                            SceneManager.sceneLoaded -= FullfillLater;
                            SceneManager.sceneLoaded += FullfillLater;
                        }

                        behaviourInfos.Add(new KeyValuePair<FieldInfo, object>(info, obj));
                    }
                }
            }
        }

        bool IsBehaviour(Type type)
        {
            return type.IsSubclassOf(typeof(Behaviour)) || registerAsMonobehaviours.Contains(type);
        }

        /// <summary>
        /// Runs on every scene load. It retries each pending type and assigns a found object to
        /// every waiting field. Fulfilled types are collected and removed after the loop, because
        /// removing from a Dictionary during foreach throws. The handler unsubscribes once nothing
        /// is pending.
        /// </summary>
        void FullfillLater(Scene scene, LoadSceneMode arg1)
        {
            List<Type> types = null;

            foreach (var behaviourInfo in behavioursToFulfillLater)
            {
                Type fieldType = behaviourInfo.Key;
                object o = Get(fieldType);
                if (o != null)
                {
                    foreach (var info in behaviourInfo.Value)
                    {
                        var field = info.Key;
                        var obj = info.Value;

                        // only assign fields that could not have been destroyed
                        if (!IsBehaviour(obj.GetType()) || (Behaviour)obj != null)
                        {
                            field.SetValue(obj, o);
                        }
                    }

                    if (types == null)
                    {
                        types = new List<Type>();
                    }
                    types.Add(fieldType);
                }
            }

            if (types != null)
            {
                // remove all items that we have fulfilled
                foreach (var type in types)
                {
                    behavioursToFulfillLater.Remove(type);
                }
            }

            if (behavioursToFulfillLater.Count == 0)
            {
                // no more behaviours to fulfill, so remove callback
                SceneManager.sceneLoaded -= FullfillLater;
            }
        }

        /// <summary>
        /// A binding replaces the requested type before the cache lookup, so a result is cached
        /// under the implementation type. For Behaviour-like types, each searched root's children,
        /// including inactive ones, are checked, and the first match ends the search. Other types
        /// are built with Activator.CreateInstance, which throws if there is no parameterless
        /// constructor. For a Model, that constructor injects itself during this call.
        /// </summary>
        public object Get(Type type)
        {
            object o = null;

            Type impl;

            if (bindings.TryGetValue(type, out impl))
            {
                type = impl;
            }

            if (!objects.TryGetValue(type, out o))
            {
                // if type is not in the DB but type is a monobehaviour, search for one in the scene with that type..

                if (IsBehaviour(type))
                {
                    IEnumerable<GameObject> gameObjects = GetRootGameObjects();

                    foreach (var gameObject in gameObjects)
                    {
                        o = gameObject.GetComponentInChildren(type, true);
                        if (o != null)
                        {
                            break;
                        }

                        if (o == null && !useInjectableTag)
                        {
                            o = UnityEngine.Object.FindObjectOfType(type);
                        }
                    }
                }
                else
                {
                    o = Activator.CreateInstance(type);
                }

                if (o != null)
                {
                    Set(type, o);
                }
            }

            return o;
        }

        IEnumerable<GameObject> GetRootGameObjects()
        {
            return useInjectableTag ? GetGameObjectsWithInjectableTag() : GetAllRootGameObjects();
        }

        IEnumerable<GameObject> GetGameObjectsWithInjectableTag()
        {
            // FindGameObjectsWithTag returns only active objects and throws if the tag is not
            // defined in the project.
            return GameObject.FindGameObjectsWithTag("Injectable");
        }

        /// <summary>
        /// A lazy sequence, so scenes are enumerated only as far as the caller reads.
        /// </summary>
        IEnumerable<GameObject> GetAllRootGameObjects()
        {
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.IsValid())
                {
                    GameObject[] roots = scene.GetRootGameObjects();
                    for (var j = 0; j < roots.Length; ++j)
                    {
                        yield return roots[j];
                    }
                }
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys because entries are removed during the loop. Objects
        /// are kept only for types that Set has recorded as global.
        /// </summary>
        public void ClearLocals()
        {
            foreach (var type in new List<Type>(objects.Keys))
            {
                if (!globalTypes.Contains(type))
                {
                    RemoveObject(objects[type]);
                    objects.Remove(type);
                    behavioursToFulfillLater.Remove(type);
                }
            }
        }

        /// <summary>
        /// Removes every cached object, including globals. Bindings and the set of global types are
        /// left as they are.
        /// </summary>
        public void ClearAll()
        {
            foreach (var type in new List<Type>(objects.Keys))
            {
                RemoveObject(objects[type]);
                objects.Remove(type);
                behavioursToFulfillLater.Remove(type);
            }
        }

        public void Remove(Type type)
        {
            // The dictionary indexer throws KeyNotFoundException if nothing is cached under the
            // type, so Remove requires a prior Set, Get or Inject for it.
            RemoveObject(objects[type]);
            objects.Remove(type);
            globalTypes.Remove(type);
            behavioursToFulfillLater.Remove(type);
        }

        /// <summary>
        /// Unregisters an object that implements IUpdatable from UpdateManager, so a cleared object
        /// does not keep receiving updates.
        /// </summary>
        void RemoveObject(object obj)
        {
            IUpdatable updatable = obj as IUpdatable;
            if (updatable != null)
            {
                UpdateManager.RemoveUpdatable(updatable);
            }
        }

        public object Set(Type type, object value)
        {
            object[] attributes = type.GetCustomAttributes(typeof(Global), false);
            if (attributes.Length > 0) {
                globalTypes.Add(type);
            }
            objects[type] = value;
            return value;
        }

        /// <summary>
        /// Checks the cache with the given type directly, without applying bindings. For a bound
        /// key, Has returns false unless an object was stored under the key itself.
        /// </summary>
        public bool Has(Type type)
        {
            return objects.ContainsKey(type);
        }
    }

    public class TimeslicedInjector : StandardInjector
    {
        /// <summary>
        /// Static, so it switches collection for every TimeslicedInjector at once. isInjecting and
        /// collection are per instance.
        /// </summary>
        static bool isCollecting = false;
        bool isInjecting;
        HashSet<Type> collection = new HashSet<Type>();
        
        public static void SetCollectionEnabled(bool enabled)
        {
            isCollecting = enabled;
        }

        /// <summary>
        /// While collecting, only the type is recorded, not obj; DoInjectCollection later resolves
        /// that type through Get. During a collection pass, a type already collected is skipped.
        /// This covers a Model that Get constructs, whose constructor calls Inject again.
        /// </summary>
        public override void Inject(object obj)
        {
            Type t = obj.GetType();
            if (isInjecting && collection.Contains(t))
            {
                /* Because of new instancing, the injection loop of some controllers(views) may already be injected after its model injection, due to the circular relationship between model and view
                   We don't need to re-inject it again. */
                return;
            }

            if (isCollecting)
            {
                collection.Add(t);
            }
            else
            {
                base.Inject(obj);
            }
        }

        /// <summary>
        /// Returns the promise that CoroutineExtensions.RunCoroutine gives for the time-sliced
        /// pass.
        /// </summary>
        public IPromise InjectCollection()
        {
            return CoroutineExtensions.RunCoroutine(TimeSlicedInjectCollection());
        }

        /// <summary>
        /// Each yield from DoInjectCollection is one step, not one frame. A frame is waited only
        /// once 5 ms of real time have passed since the last wait. For example, at about 1 ms per
        /// step, roughly five steps run per frame.
        /// </summary>
        IEnumerator TimeSlicedInjectCollection()
        {
            var till = Time.realtimeSinceStartup + 0.005f; // the injection should take no more than 5ms 
            var ie = DoInjectCollection();
            while (ie.MoveNext())
            {
                if (Time.realtimeSinceStartup > till)
                {
                    yield return null;
                    till = Time.realtimeSinceStartup + 0.005f;
                }
            }
        }

        /// <summary>
        /// Walks the collected types breadth-first. For each type it resolves the object and every
        /// Inject field's value through Get, then fills the fields. Field types not seen before are
        /// added to both the queue and the collection, so their own fields are filled later. For
        /// example, with a collection of {A} and A holding an Inject field of type B, B is
        /// constructed, queued and injected after A.
        /// </summary>
        IEnumerator DoInjectCollection()
        {
            isInjecting = true;
            // Collection is turned off first, so Inject calls made by objects constructed during
            // this pass are not only recorded.
            isCollecting = false;

            Queue<Type> typeQueue = new Queue<Type>();
            foreach (var type in collection)
            {
                typeQueue.Enqueue(type);
            }

            List<FieldInfo> allFields = new List<FieldInfo>();
            List<FieldInfo> validFields = new List<FieldInfo>();

            while (typeQueue.Count != 0)
            {
                Type currentType = typeQueue.Dequeue();
                
                allFields.Clear();
                this.FillFieldsList(currentType, allFields);
                object currentObj = Get(currentType);
                                
                validFields.Clear();

                foreach (var field in allFields)
                {
                    if (!field.IsDefined(injectType, false))
                    {
                        continue;
                    }

                    validFields.Add(field);

                    Type fieldType = field.FieldType;
                    // Checked before Get, because Get caches what it creates and a check afterward
                    // would always find the type.
                    var exist = objects.ContainsKey(fieldType);
                    object val = Get(fieldType);
                    
                    //adding a frame gap for newly created types for better time dividing
                    if (!exist) 
                    {
                        yield return null;
                    }
                    
                    if (val == null)
                    {
                        continue;
                    }

                    if (!collection.Contains(fieldType))
                    {                                                       
                        typeQueue.Enqueue(fieldType);
                        collection.Add(fieldType);
                    }
                }

                // A Behaviour type with no object in the scene gives null here and is skipped
                // without being deferred.
                if (currentObj != null)
                {
                    // Passes only the Inject fields, so InjectWithFields does not scan the full
                    // field list again.
                    InjectWithFields(currentObj, validFields);
                }
                yield return null;
            }
            isInjecting = false;
        }
    }

    /// <summary>
    /// The base constructor injects the new object before a subclass constructor body runs, so
    /// subclass code can already use the injected fields.
    /// </summary>
    public class Model
    {
        public Model()
        {
            Injector.Inject(this);
        }
    }

    public class View : MonoBehaviour
    {
        /// <summary>
        /// A subclass that overrides Awake must call base.Awake, or its fields are not injected.
        /// </summary>
        protected virtual void Awake()
        {
            Injector.Inject(this);
        }
    }

    public class Service : View
    {
    }
}
