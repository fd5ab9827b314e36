/*
 * Opens the configured link with Application.OpenURL when the button is clicked, but only if it
 * matches the shared URL pattern; otherwise an error is logged.
 */
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class HyperlinkButton : MonoBehaviour
{
    [Regex(RegexHelper.CommonRegexPattern.URL, "Must be a valid URL")]
    public string link;

    public void OnClick()
    {
        if (Regex.IsMatch(link, RegexHelper.commonRegexPatterns[RegexHelper.CommonRegexPattern.URL]))
        {
            Application.OpenURL(link);
        }
        else
        {
            Debug.LogError("URL Regex does not match URL: '" + link + "'");
        }
    }
}
