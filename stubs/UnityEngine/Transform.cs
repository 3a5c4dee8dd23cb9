// Stand-in for the Unity engine's Transform and RectTransform: the parent/child hierarchy with sibling order,
// path lookup, and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale;
            parentT = t.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(t)] = this;
            children.AddRange(t.children);
            foreach (var c in children) c.parentT = this;
        }

        internal void AttachChild(Transform p) { parentT = p; p.children.Add(this); }
        internal void SetParentRaw(Transform p)
        {
            SceneManagement.SceneManager.RemoveRoot(gameObject);
            AttachChild(p);
            gameObject.MoveToScene(p.root.gameObject.sceneData);
        }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            var pos = position; var rot = rotation; var scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            var oldScene = root.gameObject.sceneData;
            if (parentT != null) parentT.children.Remove(this);
            else SceneManagement.SceneManager.RemoveRoot(gameObject);
            parentT = p;
            if (p != null)
            {
                p.children.Add(this);
                gameObject.MoveToScene(p.root.gameObject.sceneData);
            }
            else
            {
                gameObject.MoveToScene(gameObject.isAsset ? null : oldScene ?? SceneManagement.SceneManager.SceneForNewObject());
                SceneManagement.SceneManager.AddRoot(gameObject);
            }
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive) Host.ActivateTree(gameObject); else Host.DeactivateTree(gameObject);
            }
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : SceneManagement.SceneManager.RootIndex(gameObject);
        public void SetSiblingIndex(int index)
        {
            // A transform without a parent stays where it is here, because the call returns at
            // once; Unity also moves a root object among the root objects of its scene.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part == "") continue;
                t = t.children.FirstOrDefault(c => Alive(c) && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 lossyScale
        {
            get
            {
                var s = localScale;
                for (var t = parentT; t != null; t = t.parentT) s = Vector3.Scale(s, t.localScale);
                return s;
            }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // The object itself is always searched, active or not; its children only when active.
        public T GetComponentInChildren<T>() =>
            new[] { this }.Concat(Walk(false)).SelectMany(t => t.gameObject.components).OfType<T>().FirstOrDefault(c => Alive(c as Object));
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(t => t.gameObject.components.ToArray()).Where(c => Alive(c) && c is T).Cast<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.parentT)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = this; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>This transform and its descendants, depth first; inactive branches only when asked.</summary>
        internal IEnumerable<Transform> Walk(bool includeInactive)
        {
            if (!Alive(this) || (!includeInactive && !gameObject.activeInHierarchy && !gameObject.isAsset)) yield break;
            if (!includeInactive && gameObject.isAsset && !gameObject.activeSelf) yield break;
            yield return this;
            foreach (var c in children.ToArray())
                foreach (var d in c.Walk(includeInactive)) yield return d;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // This reads only the x and y of localPosition; in Unity the value is measured from
            // the anchor reference point, so the two agree only when the anchors sit at the
            // parent's pivot.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>
        /// The size here is sizeDelta alone and the anchors are ignored; in Unity, when anchorMin
        /// and anchorMax differ, the rect also spans the parent's size between them. For example, a
        /// sizeDelta of 100×100 with pivot 0.5 gives x from −50 to 50 here, whatever the anchors
        /// are.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
