/*
 * Turns clicks on TextMesh Pro text into a LinkClickEvent carrying the clicked link's id, text and
 * index. Awake finds the TMP_Text on this object and picks the camera the hit test needs.
 * OnPointerClick asks TMP_TextUtilities which link lies under the pointer and, if there is one,
 * raises the event through SendOnLinkClicked.
 */
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TMPro
{
    public class TMP_LinkTapHandler : MonoBehaviour,  IPointerClickHandler
    {
        private TMP_Text m_TextComponent;
        private Camera m_Camera;
        private Canvas m_Canvas;

        [Serializable]
        public class LinkClickEvent : UnityEvent<string, string, int> { } // id, text, index

        /// <summary>
        /// Serialized so listeners can be wired in the Inspector; the property setter can replace
        /// it, including with null, which SendOnLinkClicked checks.
        /// </summary>
        [SerializeField]
        private LinkClickEvent m_OnLinkClicked = new LinkClickEvent();

        /// <summary>
        /// Event delegate triggered when pointer clicked over a link.
        /// </summary>
        public LinkClickEvent OnLinkClicked { get { return m_OnLinkClicked; } set { m_OnLinkClicked = value; } }

        void Awake()
        {
            m_TextComponent = gameObject.GetComponent<TMP_Text>();

            // If this is a UI text element, set the camera based on the canvas render mode.
            if (m_TextComponent.GetType() == typeof(TextMeshProUGUI))
            {
                m_Canvas = gameObject.GetComponentInParent<Canvas>();
                if (m_Canvas != null)
                {
                    // Overlay canvases are hit-tested with a null camera and other render modes
                    // with the canvas's world camera. Non-UI text uses Camera.main. With no parent
                    // Canvas the camera stays null.
                    if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                        m_Camera = null;
                    else
                        m_Camera = m_Canvas.worldCamera;
                }
            }
            else
                m_Camera = Camera.main;
        }

        private void SendOnLinkClicked(string linkID, string linkText, int linkIndex)
        {
            if (OnLinkClicked != null)
                OnLinkClicked.Invoke(linkID, linkText, linkIndex);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Tests Input.mousePosition rather than the event data's position; -1 means no link
            // lies under that point.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextComponent, Input.mousePosition, m_Camera);

            if (linkIndex != -1)
            { // was a link clicked?
                // The same index selects the entry in textInfo.linkInfo and is passed on as
                // linkIndex.
                TMP_LinkInfo linkInfo = m_TextComponent.textInfo.linkInfo[linkIndex];

                SendOnLinkClicked(linkInfo.GetLinkID(), linkInfo.GetLinkText(), linkIndex);
            }
        }
    }
}
