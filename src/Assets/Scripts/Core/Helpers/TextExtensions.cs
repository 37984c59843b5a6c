/*
 * Adds helpers to Unity UI Text: a hex form of a Color32 and a typewriter effect run as a
 * coroutine on the Text component. The effect rewrites the text every frame with rich-text color
 * tags, so the revealed part shows normally, one letter fades in, and the rest stays in the string
 * but is drawn fully transparent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public static class TextExtensions
{
    /// <summary>
    /// Produces RRGGBBAA with two uppercase hex digits per channel, the form a rich-text color tag
    /// expects, e.g. (255, 0, 0, 128) gives "FF000080".
    /// </summary>
    public static string ToHex(this Color32 color)
    {
        return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
    }

    public static Coroutine TypewriterTerm(this Text text, string term, float letterFadeInTime = 0f)
    {
        return Typewriter(text, LocalizationManager.GetTermTranslation(term), letterFadeInTime);
    }

    public static Coroutine Typewriter(this Text text, string s, float letterFadeInTime = 0f)
    {
        return text.StartCoroutine(TypewriterCoro(text, s, letterFadeInTime));
    }

    public static IEnumerator TypewriterCoro(this Text text, string s, float letterFadeInTime = 0f)
    {
        Color32 targetColor = text.color;

        Color32 transparent = new Color32(targetColor.r, targetColor.g, targetColor.b, 0);
        // Steps three characters at a time, so only every third character fades in; the two after
        // it show at once on the next step as part of the revealed prefix.
        for (int i = 0; i < s.Length; i += 3)
        {
            i = Math.Min(i, s.Length);
            var before = s.Substring(0, i);
            var current = s[i];
            if (current == ' ')
            {
                continue;
            }
            var after = s.Substring(i + 1);

            float timeOnCurrentLetter = 0f;
            // With the default fade time of 0 this loop runs for a single frame per step.
            while (timeOnCurrentLetter <= letterFadeInTime)
            {
                Color32 letterColor = Color32.Lerp(transparent, targetColor,
                    timeOnCurrentLetter / letterFadeInTime);
                text.text = String.Format("{0}<color=#{1}>{2}</color><color=#00000000>{3}</color>",
                    before, ToHex(letterColor), current, after);
                timeOnCurrentLetter += Time.deltaTime;
                yield return null;
            }
        }

        // Writing the plain string at the end leaves no color tags in the final text.
        text.text = s;


    }
}
