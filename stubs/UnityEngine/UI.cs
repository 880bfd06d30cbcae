/*
 * Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
 * the components that the project's scripts read and write, with no layout or rendering. A
 * VertexHelper holds its mesh as a plain triangle stream.
 */
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        /// <summary>
        /// Calls the listeners that were added when the invocation began.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        /// <summary>
        /// Empty in this stub, so nothing is marked for redrawing and mesh effects never get
        /// ModifyMesh called through it; in Unity this marks the graphic's vertices for a rebuild
        /// before the next render.
        /// </summary>
        public void SetVerticesDirty()
        {
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public bool resizeTextForBestFit;
        public int resizeTextMaxSize = 40;

        public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class InputField : UIBehaviour
    {
        public string text = string.Empty;
    }

    public class Button : UIBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, unlike Unity, which queues the layout under the given RectTransform
        /// for a rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> stream = new List<UIVertex>();

        public void GetUIVertexStream(List<UIVertex> output)
        {
            output.Clear();
            output.AddRange(stream);
        }

        public void Clear()
        {
            stream.Clear();
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            stream.AddRange(verts);
        }
    }
}
