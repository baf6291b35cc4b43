using TMPro;
using UnityEngine;

/// <summary>
/// Fits the frame of a key icon to its label: a one-letter key keeps the smallest width, longer
/// names ("Space", "Left Shift") widen it by a fixed amount per character.
/// </summary>
public class KeyBindSizeControl : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI keyText;
    [SerializeField] RectTransform keyFrame;
    [SerializeField] float minWidth = 20f;
    [SerializeField] float widthPerCharacter = 10f;

    public void UpdateSize()
    {
        float width = Mathf.Max(minWidth, keyText.text.Length * widthPerCharacter);
        keyFrame.sizeDelta = new Vector2(width, keyFrame.sizeDelta.y);
    }
}
