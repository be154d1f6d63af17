/*
 * RequireComponent keeps a Text attached; Start sets its text once from GameStateScript's lookup
 * of key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizationUIText : MonoBehaviour
{
    public string key;

    void Start()
    {
        GetComponent<Text>().text = GameStateScript.Instance.GetText(key);
    }
}
