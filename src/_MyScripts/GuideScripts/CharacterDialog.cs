/*
 * Drives a character speech dialog. Each frame it fades its own CanvasGroup in, and after a pause
 * it fades in a continue prompt, while a coroutine types the message out. CanContinue reports when
 * both the prompt and the typing have finished. CancelTypewriter jumps straight to the full
 * message, so a tap can either skip the typing or move on.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDialog : MonoBehaviour
{
    public enum WrestlerToSpeak { DEFAULT, PLAYER }
    public Text HeaderText;
    public Text MessageText;
    public Image CharacterImage;
    public Text ContinueText;
    public Image SmallCharacterImageContainer;
    public Image SmallCharacterImage;
    public Sprite[] possibleSprites;
    const float animateInDuration = 0.2f;
    const float continueTextDelay = 0.3f;
    const float continueTextAnimateDuration = 0.2f;
    float delayProgress = 0;
    private bool typewriterInProgress;
    private Coroutine typewriterEffect;
    private string messageText;

    public bool CanContinue()
    {
        // True when the prompt is disabled or fully shown, and no typing is running.
        return (!ContinueText.enabled || (ContinueText.enabled && ContinueText.GetComponent<CanvasGroup>().alpha == 1f)) && !this.typewriterInProgress;
    }

    void OnDisable()
    {
        // Deactivating the object stops its coroutines, so the flag is cleared here or CanContinue
        // would stay false.
        this.typewriterInProgress = false;
        this.typewriterEffect = null;
        this.messageText = null;
    }

    void Update()
    {
        AnimateIn(Time.deltaTime);
    }
    void AnimateIn(float delta)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        CanvasGroup continueGroup = ContinueText.GetComponent<CanvasGroup>();
        // The dialog fades from 0 to 1 over 0.2 s (about 12 frames at 60 fps); while it fades, the
        // prompt is kept hidden and its delay restarts.
        if (canvasGroup.alpha < 1f)
        {
            float alpha = canvasGroup.alpha / 1f;
            alpha += delta / animateInDuration;
            alpha = Mathf.Min(1f, alpha);
            canvasGroup.alpha = alpha;
            continueGroup.alpha = 0f;
            delayProgress = 0;
        }
        else if (continueGroup.alpha < 1f)
        {
            // Once the dialog is opaque, the prompt waits for 0.3 s of accumulated delta, then
            // fades in at the same 0.2 s rate.
            if (delayProgress < continueTextDelay) delayProgress += delta;
            else
            {
                float alpha = continueGroup.alpha / 1f;
                alpha += delta / animateInDuration;
                alpha = Mathf.Min(1f, alpha);
                continueGroup.alpha = alpha;
            }
        }
    }

    public void SetSmallCharacterImage(Sprite sprite)
    {
        SmallCharacterImageContainer.gameObject.SetActive(true);
        CharacterImage.gameObject.SetActive(false);
        SmallCharacterImage.sprite = sprite;
    }
    public void SetLargeCharacterImage(Sprite sprite)
    {
        SmallCharacterImageContainer.gameObject.SetActive(false);
        CharacterImage.gameObject.SetActive(true);
        CharacterImage.sprite = sprite;
    }
    public void TypewriterMessageTerm(string term)
    {
        TypewriterMessageText(LocalizationManager.GetTermTranslation(term));
    }
    public void TypewriterMessageText(string text)
    {
        this.typewriterEffect = StartCoroutine(MessageTypewriter(text));
    }
    IEnumerator MessageTypewriter(string text)
    {
        // The full text is stored so CancelTypewriter can show it at once.
        this.messageText = text;
        this.typewriterInProgress = true;
        yield return MessageText.TypewriterCoro(this.messageText);
        this.typewriterInProgress = false;
    }
    public void CancelTypewriter()
    {
        if (this.typewriterInProgress)
        {
            // Stops the typing and writes out the whole message, so the next CanContinue check can
            // pass.
            this.StopCoroutine(this.typewriterEffect);
            this.MessageText.text = this.messageText;
            this.typewriterInProgress = false;
            this.typewriterEffect = null;
        }
    }
}
