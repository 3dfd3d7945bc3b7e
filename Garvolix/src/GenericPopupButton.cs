/*
 * Keeps the button hidden from Awake until Activate shows it and adds a listener that calls the
 * given action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GenericPopupButton : MonoBehaviour
{
    [SerializeField]
    public Button Button;
    void Awake()
    {
        Button.gameObject.SetActive(false);
    }
    public virtual void Activate(Action onClick)
    {
        Button.gameObject.SetActive(true);
        // Each call adds one more listener, so activating twice runs the action twice per click.
        Button.onClick.AddListener(() => { onClick(); });
    }

}
