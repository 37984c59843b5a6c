/*
 * Shows a strip of stage nodes around the current stage, labelled from two stages ahead to two
 * behind. The backgrounds take circuit colours and the borders mark stages that have an encounter.
 * The strip slides up and deactivates when a boss appears and slides back down when a regular
 * opponent returns. After sliding in, it rotates the nodes one place if the stage rose within the
 * same circuit. A circuit completion also slides it in and rotates. currentIndex (the node showing
 * the current stage) and prevStage (the stage at the last opponent change) are shared by all the
 * handlers.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class StageDisplay : MonoBehaviour
{
    /// <summary>
    /// Duration of each slide in seconds. Slide-ins also wait this long before moving, so 0.2
    /// seconds of delay is followed by 0.2 seconds of motion.
    /// </summary>
    public const float animationTime = 0.2f;

    /// <summary>
    /// Node images. The index arithmetic below is worked with five of them.
    /// </summary>
    [SerializeField]
    private List<Image> nodes;
    [SerializeField]
    private Sprite normalBorder;
    [SerializeField]
    private Sprite encounterBorder;
    [SerializeField]
    private Sprite[] backgrounds;
    /// <summary>
    /// Index of the node that shows the current stage. RotateNodes moves it back by one, wrapping
    /// from 0 to the last index.
    /// </summary>
    private int currentIndex = 0;
    /// <summary>
    /// Stage at the previous opponent change. It is used to tell whether the stage rose and whether
    /// the circuit changed.
    /// </summary>
    private int prevStage;

    private void Start()
    {
        // prevStage is seeded before the first OnOpponentChanged, so that call sees no stage
        // increase.
        prevStage = OpponentManager.instance.Stage;
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        EnvironmentManager.instance.OnEnvironmentChanged += CircuitCompleted;
        OnOpponentChanged(OpponentManager.instance.CurrentOpponent);
        UpdateTextAndImages();
        // Start only runs while the object is active, so the first call takes either the boss
        // slide or the guide branch. For a boss, this line hides the strip at once instead of
        // waiting for the slide.
        gameObject.SetActive(!OpponentManager.instance.CurrentOpponent.IsBoss);
        PlayerManager.instance.OnPrestige += OnPrestige;
    }
    
    private void OnDestroy ()
    {
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
        EnvironmentManager.instance.OnEnvironmentChanged -= CircuitCompleted;
        PlayerManager.instance.OnPrestige -= OnPrestige;
    }

    public void OnPrestige(bool reset)
    {
        UpdateTextAndImages();
    }

    public void OnOpponentChanged(Opponent opponent)
    {
        RectTransform rect = (transform as RectTransform);
        // For a boss, the strip slides up by its own height, then resets to its resting y of 0
        // while hidden.
        if (opponent.IsBoss)
        {
            Go.to(
                rect,
                animationTime,
                new GoTweenConfig()
                    .anchoredPosition(new Vector2(
                        rect.anchoredPosition.x,
                        rect.rect.height
                    ))
                    .onComplete(tween =>
                    {
                        rect.anchoredPosition = new Vector2(
                            rect.anchoredPosition.x,
                            0
                        );
                        this.gameObject.SetActive(false);
                    })
                );
        }
        else
        {
            // Only a hidden strip, for example one hidden by a boss, gets the slide-in and
            // optional rotation.
            if (!this.gameObject.activeInHierarchy)
            {
                // this is a new circuit if the circuit numbers are different
                bool isNewCircuit = CircuitsManager.instance.GetCircuitForPlayerStage(prevStage) != CircuitsManager.instance.GetCircuitForPlayerStage(OpponentManager.instance.Stage);
                if ( CircuitsManager.instance.CircuitNumberOnPrestige > CircuitsManager.instance.GetCircuitForPlayerStage(prevStage).CircuitOrder)
                {
                    // if we're later in the circuit progression, don't show new circuit info. this check straightens up permadeath (level down logic)
                    isNewCircuit = false;
                }
                UpdateTextAndImages();
                // Rotation happens only for a rise within one circuit. Stage 7 to 8 in the same
                // circuit rotates, while a circuit change or a drop in stage only relabels. The
                // closure captures the value computed here.
                bool rotate = OpponentManager.instance.Stage > prevStage && !isNewCircuit;
                // The strip is parked above by its own height before activation, so the tween
                // slides it down into view.
                rect.anchoredPosition = new Vector2(
                    rect.anchoredPosition.x,
                    rect.rect.height
                );
                this.gameObject.SetActive(true);
                Go.to(
                    rect,
                    animationTime, 
                    new GoTweenConfig()
                        .setDelay(animationTime)
                        .anchoredPosition(new Vector2(
                            rect.anchoredPosition.x,
                            0
                        ))
                        .onComplete(t =>
                        {
                            if (rotate) RotateNodes();
                        })
                );
            }

            else if (!GuideManager.instance.HasGuideFinished())
            {
                // While the guide is unfinished and the strip is visible, a stage increase only
                // relabels the nodes. Once the guide is done, a visible strip is left as it is
                // here.
                bool stageWasIncremented = OpponentManager.instance.Stage > prevStage;
                if (stageWasIncremented)
                {
                    UpdateTextAndImages();
                }
            }
        }

        // prevStage is updated on every path, including the boss path, so the next call compares
        // against the stage seen now.
        prevStage = OpponentManager.instance.Stage;
    }

    /// <summary>
    /// The environmentIsDifferent flag is ignored. Every environment change jumps the strip up,
    /// slides it in and rotates it, even if it was already visible.
    /// </summary>
    private void CircuitCompleted(bool environmentIsDifferent)
    {
        RectTransform rect = (transform as RectTransform);
        rect.anchoredPosition = new Vector2(
            rect.anchoredPosition.x,
            rect.rect.height
        );
        this.gameObject.SetActive(true);
        Go.to(
            rect,
            animationTime, 
            new GoTweenConfig()
                .setDelay(animationTime)
                .anchoredPosition(new Vector2(
                    rect.anchoredPosition.x,
                    0
                ))
                .onComplete(t =>  
                {
                    RotateNodes();
                })
        );
    }

    /// <summary>
    /// Tweens every node except hideIndex into the next node's slot over 0.5 seconds, moving
    /// position, scale and both anchors in parallel. With five nodes and currentIndex 0, hideIndex
    /// is 2, and nodes 0, 1, 3 and 4 move into the slots of nodes 1, 2, 4 and 0.
    /// </summary>
    private void RotateNodes()
    {
        GoTweenFlow flow = new GoTweenFlow();                   
        flow.autoRemoveOnComplete = true;
        int hideIndex = (currentIndex + 2) % nodes.Count;
        for (int i = 0; i < nodes.Count; i++)
        {
            if (i == hideIndex) continue;
            RectTransform nextRect = nodes[((i) + 1) % nodes.Count].rectTransform;
            flow.insert(0f,
                new GoTween(
                    nodes[i].rectTransform,
                    0.5f,
                    new GoTweenConfig()
                        .anchoredPosition(nextRect.anchoredPosition)
                )
            );
            flow.insert(0f, 
                new GoTween(
                    nodes[i].rectTransform,
                    0.5f,
                    new GoTweenConfig()
                        .scale(nextRect.localScale)
                )
            );
            flow.insert(0f, 
                new GoTween(
                    nodes[i].rectTransform,
                    0.5f,
                    new GoTweenConfig()
                        .anchorMin(nextRect.anchorMin)
                )
            );
            flow.insert(0f, 
                new GoTween(
                    nodes[i].rectTransform,
                    0.5f,
                    new GoTweenConfig()
                        .anchorMax(nextRect.anchorMax)
                )
            );
        }

        flow.play();

        // With the animation, we place the final node in the top spot.
        RectTransform lastNodeRect = nodes[hideIndex].rectTransform;
        // The tween targets were passed as value copies when built, so snapping the skipped node
        // here does not change where the others go. The skipped node takes the slot of node
        // (currentIndex+3), for example node 3 when currentIndex is 0.
        RectTransform firstNodeRect = nodes[(currentIndex + 3) % nodes.Count].rectTransform;
        lastNodeRect.anchoredPosition = firstNodeRect.anchoredPosition;
        lastNodeRect.localScale = firstNodeRect.localScale;
        lastNodeRect.anchorMin = firstNodeRect.anchorMin;
        lastNodeRect.anchorMax = firstNodeRect.anchorMax;

        // Next the current node will be the node that was previously the last node
        currentIndex--;
        // The index wraps from 0 to Count-1, for example 0 to 4 with five nodes. The node that
        // showed the next stage now shows the current one.
        if (currentIndex < 0)
        {
            currentIndex = nodes.Count - 1;
        }
        UpdateTextAndImages();
    }

    private void UpdateTextAndImages()
    {
        // Labels the slots from the top down. With currentIndex 0 and stage 10, nodes 3, 4, 0, 1
        // and 2 show 12, 11, 10, 9 and 8, so node currentIndex holds the current stage.
        for (int i = 0; i < nodes.Count; i++)
        {
            int index = (currentIndex + 3 + i) % 5;

            // Clamped at 0 so early stages never go negative. At stage 1 the labels are 3, 2, 1,
            // 0, 0.
            int stageToDisplay = Mathf.Max(0, OpponentManager.instance.Stage + 2 - i);;
            nodes[index].GetComponentInChildren<Text>().text = stageToDisplay.ToString();
            var canvasGroup = nodes[index].GetComponent<CanvasGroup>();
            // Labels at or below 0, or above MaxStage, are made invisible, but only on nodes that
            // have a CanvasGroup.
            if ((stageToDisplay <= 0 || stageToDisplay > ConfigManager.instance.CurrentOpponentConfig.MaxStage) && canvasGroup != null)
            {
                canvasGroup.alpha = 0;
            }
            else if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
            }
            Image imageToChange = null;
            Image image = nodes[index];

            // The circuit order never drops below CircuitNumberOnPrestige. The config's
            // StageDisplayColor is wrapped by the background count, so colour 5 with 4 backgrounds
            // picks index 1.
            int newCircuitOrder = Mathf.Max(CircuitsManager.instance.CircuitNumberOnPrestige, CircuitsManager.instance.GetCircuitForPlayerStage(stageToDisplay).CircuitOrder);
            image.sprite = backgrounds[CircuitsManager.instance.GetOrderedCircuitConfigs()[newCircuitOrder].StageDisplayColor % backgrounds.Length];

            // GetComponentsInChildren includes the node's own Image, so the loop takes the first
            // other Image as the border. Each node needs such a child.
            Image[] childImages = image.GetComponentsInChildren<Image>();

            for (int childIndex = 0; childIndex < childImages.Length; childIndex++)
            {
                if (childImages[childIndex] != image)
                {
                    imageToChange = childImages[childIndex];
                    break;
                }
            }

            if (OpponentManager.instance.DoesStageHaveEncounter(stageToDisplay))
            {
                imageToChange.sprite = encounterBorder;
            }
            else
            {
                imageToChange.sprite = normalBorder;
            }
        }
    }
}
