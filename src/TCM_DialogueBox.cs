/*
 * Shows dialogue lines in a box that types the text out one character at a time and shows a
 * speaker portrait on the left or right. The zone sets DialogueInfo before calling FadeIn, because
 * FadeIn reads its Type and PortraitId to choose a portrait. ChangeText restarts the typing for
 * each new line, and FadeOut fades both portraits along with the box.
 */
namespace SyviNo {

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

public class TCM_DialogueBox : DialogueBox
{
    public Image LeftPortrait;
    public Image RightPortrait;
    public TCM_PortraitsContainer PortraitsContainer;
    public float DialogueScrollDelay = 0.02f;

    [MMReadOnly]
    public DialogueInfo DialogueInfo;

    protected Coroutine _animateTextCoroutine;

    /// <summary>
    /// Overrides the ChangeText method to use text scrolling
    /// </summary>
    public override void ChangeText(string newText)
    {
        // Stopping the running coroutine first keeps two typing loops from writing into the same
        // text field at once.
        if (_animateTextCoroutine != null) StopCoroutine(_animateTextCoroutine);
        _animateTextCoroutine = StartCoroutine(AnimateText(newText));
    }

    
    /// <summary>
    /// Fades in the box and then the text and arrow
    /// </summary>
    public override void FadeIn(float duration)
    {
        base.FadeIn(duration);

        // Handles the portraits
        if(this.DialogueInfo.Type == DialogueType.Dialogue) {
            PortraitInfo portrait = new PortraitInfo();
            bool foundPortrait = false;
            // A PortraitId of "0" means no portrait, so no lookup is made and both images stay
            // hidden.
            if(PortraitsContainer != null && this.DialogueInfo.PortraitId != "0") {
                foundPortrait = PortraitsContainer.FindPortrait(this.DialogueInfo.PortraitId, out portrait);
            }

            if(foundPortrait) {
                if(portrait.orientation == PortraitInfo.Orientation.Left) {
                    // Both images are cleared before one is faded in, so a portrait from an
                    // earlier line never stays visible on the other side.
                    RightPortrait.color = Color.clear;
                    LeftPortrait.color = Color.clear;

                    LeftPortrait.sprite = portrait.Image;
                    StartCoroutine(MMFade.FadeImage(LeftPortrait, duration, _backgroundColor));
                } else {
                    LeftPortrait.color = Color.clear;
                    RightPortrait.color = Color.clear;

                    RightPortrait.sprite = portrait.Image;
                    StartCoroutine(MMFade.FadeImage(RightPortrait, duration, _backgroundColor));
                }
            } else {
                LeftPortrait.color = Color.clear;
                RightPortrait.color = Color.clear;
            }
            
        } else {
            LeftPortrait.color = Color.clear;
            RightPortrait.color = Color.clear;
        }
    }

    public override void FadeOut(float duration)
    {
        base.FadeOut(duration);
        // Keeps the background's RGB with zero alpha, so the portraits fade to fully transparent.
        Color transblack = new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 0f);
        StartCoroutine(MMFade.FadeImage(LeftPortrait, duration, transblack));
        StartCoroutine(MMFade.FadeImage(RightPortrait, duration, transblack));
    }

    /// <summary>
    /// Types out the dialogue text one character at a time
    /// </summary>
    /// <param name="dialogueText"></param>
    /// <returns></returns>
    protected virtual IEnumerator AnimateText(string dialogueText)
    {
        DialogueText.text = "";
        yield return new WaitForSeconds(DialogueScrollDelay);

        // Remove(i + 1) keeps the first i + 1 characters. For "Hi!" the field shows "H", then
        // "Hi", then "Hi!" (the last step uses the whole string), with one DialogueScrollDelay
        // wait before the loop and one after each character.
        for (int i = 0; i < dialogueText.Length; i++ )
        {
            string tempDialogue = dialogueText;
            if (i + 1 < dialogueText.Length)
            {
                tempDialogue = dialogueText.Remove(i + 1);
            }
            
            DialogueText.text = tempDialogue;
            yield return new WaitForSeconds(DialogueScrollDelay);
        }
        DialogueText.text = dialogueText;
    }
}
}
