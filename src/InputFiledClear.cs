/*
 * Clears the text of the InputField on the same object whenever the assigned ClearButton is
 * clicked; the listener is added once in Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputFiledClear : MonoBehaviour
{
    #region EVENTS
    public Button ClearButton;
    #endregion

    #region PROPERTIES

    /// <summary>
    /// The component is looked up on every access; RequireComponent ensures it is present.
    /// </summary>
    private InputField inputField
    {
        get { return GetComponent<InputField>(); }
    }
    #endregion

    #region METHODS
    protected virtual void Start()
    {
        ClearButton.onClick.AddListener(ClearText);
    }

    protected virtual void ClearText()
    {
        inputField.text = string.Empty;
    }
    #endregion
}
