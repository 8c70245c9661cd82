// Stand-in for Unity's Object.Instantiate: a deep copy of the GameObject tree, its components and
// their serialized fields, with references inside the tree pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays = true)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = original is Component component ? component.gameObject : original as GameObject;
            if (original is Material material) return new Material(material) { name = material.name + "(Clone)" };
            if (original is Mesh mesh) return new Mesh(mesh) { name = mesh.name + "(Clone)" };
            if (root == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerializedFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var rootCopy = CloneTree(root, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform)) CopySerializedFields(pair.Key, pair.Value, map);
            rootCopy.name = root.name + "(Clone)";
            rootCopy.transform.SetParent(parent, worldPositionStays);
            AwakenTree(rootCopy);
            return map[original];
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, true);
            copy.SetActiveSilently(original.activeSelf);
            map[original] = copy;
            foreach (var component in original.components)
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                if (component is Behaviour behaviour) ((Behaviour)componentCopy).SetEnabledSilently(behaviour.enabled);
                if (component is Transform pose) ((Transform)componentCopy).CopyPose(pose);
                copy.Attach(componentCopy);
                map[component] = componentCopy;
            }
            foreach (var child in original.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentSilently(copy.transform);
            return copy;
        }

        private static void AwakenTree(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (var component in new List<Component>(gameObject.components))
                if (component is MonoBehaviour behaviour) behaviour.Awaken();
            foreach (var child in new List<Transform>(gameObject.transform.children)) AwakenTree(child.gameObject);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object) && type != typeof(Object) && type != typeof(Component)
                   && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                        yield return field;
        }

        private static void CopySerializedFields(object original, object copy, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(original.GetType()))
                field.SetValue(copy, CopyValue(field.GetValue(original), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _: return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            // A public field whose class is not marked serializable, or that holds a delegate,
            // ends up sharing the original's object here; Unity does not serialize such fields, so
            // its copy keeps the value its own construction gave it.
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return value;
            var copy = Activator.CreateInstance(type, true);
            CopySerializedFields(value, copy, map);
            return copy;
        }
    }
}
