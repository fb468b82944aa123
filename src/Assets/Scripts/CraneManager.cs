/*
 * Runs a crane-drop stacking game: a crane carrying a block sweeps back and forth, and a tap drops
 * the block onto a physics-driven tower. Public calls from outside drive the flow: StartGame, then
 * DropBlock on each tap, then IncreaseBlock to raise the camera and hand the crane its next block.
 * EndLevel drops winged bonus blocks, and Reset or PlayAnimRemoveGameObject clear the tower. Each
 * time the crane reaches an end of its path, CheckPoint waits for the last dropped block to
 * settle, then scores it and tracks a streak through events. While recording, Update stores one
 * pose per frame for the crane parts and background. Rewind replays those poses newest-first and
 * gives the last dropped block back to the crane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CraneManager : MonoBehaviour
{
    /// <summary>
    /// Tween id for the clamp animations, so HideFirm can kill them apart from the crane tweens.
    /// </summary>
    private const string ID_TWEEN_FIRM  = "TweenFirm";
    /// <summary>
    /// Shared id for the crane and tower tweens; Reset and PlayAnimRemoveGameObject kill every
    /// tween carrying it.
    /// </summary>
    private const string ID_TWEEN = "TweenCraneManager";
    /// <summary>
    /// Added to the top block's height to get the camera's target y in MoveCamera.
    /// </summary>
    private const float OFFSET_Y_CAMERA = 2.32f;
    public Action<bool, int, Vector3> OnGetPoint = (a,b,c) => { };
    public Action OnSpawnBlock = () => { };
    public Action OnBlockItemTrigger = () => { };
    public Action OnBlockItemFalled = () => { };
    public Action OnDropFirstBlock = () => { };
    public Action OnRewindCompleted = () => { };
    public Action OnDropBonusBlockItemCompleted = () => { };
    public Action<bool, int, int> OnAchievedPointInRow = (a,b,c) => { };
    [SerializeField] private Block[] arrBlocks;
    [SerializeField] private GameObject[] arrPrefabsBlock;
    [SerializeField] private Sprite[] arrSpriteBase;
    [SerializeField] private GameObject objectRayCast;
    [SerializeField] private List<GameObject> droppedBlock = new List<GameObject>();
    [SerializeField] private float xLeft;
    [SerializeField] private float xRight;
    [SerializeField] private float yStart;
    [SerializeField] private float yRandom;
    [SerializeField] private float durationMove;
    [SerializeField] private Transform tfCamera;
    [SerializeField] private Transform tfMoving;
    [SerializeField] private Transform tfChildBlock; // parent for dropped items
    [SerializeField] private Transform tfSpawnBigBlock;
    [SerializeField] private Transform tfSpawnSmallBlock;
    [SerializeField] private Transform tfBonusBlock;
    [SerializeField] private Transform tfAim;
    [SerializeField] private Transform tfGear;
    [SerializeField] private Transform tfCraneLeft;
    [SerializeField] private Transform tfCraneRight;
    [SerializeField] private Transform[] tfFirmContainer;
    [SerializeField] private Transform[] tfFirmLeft;
    [SerializeField] private Transform[] tfFirmRight;
    [SerializeField] private Transform tfBaseBlock;
    [SerializeField] private AnimationCurve curveDropCrane;
    [SerializeField] private Transform tfBG;
    [SerializeField] private Animator animatorCrane;
    /// <summary>
    /// Index in droppedBlock of the block that SetStaticCurrentDroppedBlock last made static;
    /// RoutineWing lines up the blocks above it.
    /// </summary>
    private int indexItemStatic;
    /// <summary>
    /// Left-side slot for bonus blocks; SpawnBonusBlock mirrors x for odd indices.
    /// </summary>
    private Vector3 positionBonusBlock = new Vector3(-5.5f, -1.35f);
    /// <summary>
    /// Stored crane time scale that MoveCrane applies to each new sweep; it only changes through
    /// SetTimeScaleTweenMovingSlow and is reset to 1 on a fall or Reset.
    /// </summary>
    private float timeScaleTweenMoving = 1f;
    /// <summary>
    /// Seconds per unit of travel, so a sweep's duration is movement times its distance. For
    /// example, durationMove 4 over a span of 800 gives 0.005, and a full sweep takes 4 seconds.
    /// </summary>
    private float movement;
    /// <summary>
    /// Set when a block triggers; MoveCamera does nothing unless it is set, and clears it on use.
    /// </summary>
    private bool needMoveUpCamera = false;
    private bool startGame =  false;
    private bool isLose = false;
    private bool isRecording = false;
    private bool isRewind = false;
    /// <summary>
    /// True from Reset until the first score, which is then fixed at 2; DropBlock also uses it to
    /// raise OnDropFirstBlock.
    /// </summary>
    private bool isFirstTap = false;
    private bool isMoving = false;
    /// <summary>
    /// Once set, every new sweep in MoveCrane re-aims the marker, until a fall or Reset clears it.
    /// </summary>
    private bool isSelectingAim = false;
    private bool isShowFirm = false;
    private Tween tweenMoveBlock;
    private Tween tweenRotateGear;
    /// <summary>
    /// The running WaitForGetPoint coroutine, kept so StopDelayCall can cancel scoring.
    /// </summary>
    private IEnumerator enumeratorGetPoint;
    /// <summary>
    /// The block hanging from the crane; null between a drop and the next SpawnBlock.
    /// </summary>
    private GameObject currentMovingBlock;
    /// <summary>
    /// Frame histories recorded by Update, with index 0 always the newest frame, so Rewind can pop
    /// from the front to play backwards.
    /// </summary>
    private List<StoreTransform> storeTransformCraneLeft;
    private List<StoreTransform> storeTransformCraneRight;
    private List<StoreTransform> storeTransformMoving;
    private List<StoreTransform> storeTransformBG;
    private int hashAnimDropSmall;
    private int hashAnimDropBig;
    /// <summary>
    /// Animator state hash of the throw animation for the current block size, chosen in SpawnBlock
    /// and Rewind.
    /// </summary>
    private int currentHash;
    private HouseStyle currentHouseStyle;
    private HouseLevelBlock currentHouseLevelBlock;
    /// <summary>
    /// Local rect of this object; DropBlock ignores taps while the crane's local position lies
    /// outside it.
    /// </summary>
    private Rect rect;
    private int currentPointInARow = 0;
    /// <summary>
    /// When set, the next MoveCrane leaves the new tween at DOTween's default time scale of 1
    /// instead of applying timeScaleTweenMoving, then clears the flag.
    /// </summary>
    private bool isArchiveSlow = false;
    /// <summary>
    /// The start and end of the current sweep; GetCurrentPositionMoving projects the aim onto this
    /// segment.
    /// </summary>
    private Vector3 positionBeginMoving;
    private Vector3 positionTargetMoving;


    private void Start()
    {
        // The history lists must exist before Update can run a record or rewind.
        storeTransformCraneLeft = new List<StoreTransform>();
        storeTransformCraneRight = new List<StoreTransform>();
        storeTransformMoving = new List<StoreTransform>();
        storeTransformBG = new List<StoreTransform>();
        rect = GetComponent<RectTransform>().rect;
        isRewind = false;
        isRecording = false;
        
        hashAnimDropBig = Animator.StringToHash("AnimCraneThrowBlock_0");
        hashAnimDropSmall = Animator.StringToHash("AnimCraneThrowBlock_1");

        animatorCrane.enabled = false;
        tfMoving.gameObject.SetActive(false);
        objectRayCast.gameObject.SetActive(false);

        // Derived once here, and again in IncreaseMovement when durationMove shrinks.
        movement = durationMove / Mathf.Abs(xLeft - xRight);

        HideFirm();
        tfAim.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Inserting at index 0 keeps the newest pose first. Ten recorded frames give lists of
        // length 10, with the latest at [0].
        if (isRecording)
        {
            storeTransformCraneLeft.Insert(0, new StoreTransform()
            {
                position = tfCraneLeft.position,
                rotation = tfCraneLeft.eulerAngles
            });

            storeTransformCraneRight.Insert(0, new StoreTransform()
            {
                position = tfCraneRight.position,
                rotation = tfCraneRight.eulerAngles
            });

            storeTransformMoving.Insert(0, new StoreTransform()
            {
                position = tfMoving.position,
                rotation = tfMoving.eulerAngles
            });

            storeTransformBG.Insert(0, new StoreTransform()
            {
                position = tfBG.position,
                rotation = tfBG.eulerAngles
            });
        }

        if(isRewind)
        {
            // The background list is not part of this end test. Rewind stops once the three crane
            // lists are empty.
            if (storeTransformCraneLeft.IsNullOrEmpty() && storeTransformCraneRight.IsNullOrEmpty() && storeTransformMoving.IsNullOrEmpty())
            {
                StopRewind();
            }
            else
            {
                // Each frame applies the newest stored pose and removes it, so playback runs
                // backwards at one recorded frame per rendered frame.
                tfCraneLeft.position = storeTransformCraneLeft[0].position;
                tfCraneLeft.eulerAngles = storeTransformCraneLeft[0].rotation;
                storeTransformCraneLeft.RemoveAt(0);

                tfCraneRight.position = storeTransformCraneRight[0].position;
                tfCraneRight.eulerAngles = storeTransformCraneRight[0].rotation;
                storeTransformCraneRight.RemoveAt(0);

                tfMoving.position = storeTransformMoving[0].position;
                tfMoving.eulerAngles = storeTransformMoving[0].rotation;
                storeTransformMoving.RemoveAt(0);

                tfBG.position = storeTransformBG[0].position;
                tfBG.eulerAngles = storeTransformBG[0].rotation;
                storeTransformBG.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Starts one sweep toward the opposite end, chosen by the sign of local x. When the sweep
    /// finishes it starts the next sweep and scores, so the crane ping-pongs until paused or
    /// killed.
    /// </summary>
    private void MoveCrane()
    {
        KillTweenMoving();

        // Left of center heads right, otherwise left; at exactly 0 the crane heads to xLeft.
        var posX = tfMoving.localPosition.x < 0 ? xRight : xLeft;
           
        float yRanDirFirst = tfMoving.localPosition.y;
        float yRanDirSecond = tfMoving.localPosition.y;
        // Only when the crane sits beyond 400 from center, which is near an end, is the sweep's
        // height randomized. Small blocks pick one of two tilted paths, while big blocks get a
        // flat path at a random height.
        if (Mathf.Abs( tfMoving.localPosition.x) > 400)
        {
            if(currentHouseLevelBlock == HouseLevelBlock.SmallBlock)
            {
                // Unity's int Random.Range excludes its maximum, so this picks 0 or 1 with equal
                // odds.
                if (UnityEngine.Random.Range(0, 2) == 1)
                {
                    yRanDirFirst = UnityEngine.Random.Range(-10, 10);
                    yRanDirSecond = UnityEngine.Random.Range(120, 180);
                }
                else
                {
                    yRanDirFirst = UnityEngine.Random.Range(180, 200);
                    yRanDirSecond = UnityEngine.Random.Range(0, 60);
                }
            }
            else
            {
                yRanDirFirst = UnityEngine.Random.Range(0, 100);
                yRanDirSecond = yRanDirFirst;
            }
        }
       
        
       
        positionBeginMoving = new Vector3(tfMoving.localPosition.x, yRanDirFirst, tfMoving.localPosition.z);
        positionTargetMoving = new Vector3(posX, yRanDirSecond, tfMoving.localPosition.z);

        // The crane jumps to the randomized start height before the tween begins, so the path runs
        // straight from begin to target.
        tfMoving.localPosition = positionBeginMoving;

        // The duration scales with the remaining distance. At 0.005 seconds per unit, a 600-unit
        // sweep takes 3 seconds.
        var distance = movement * Mathf.Abs(posX - tfMoving.localPosition.x);

        tweenMoveBlock = tfMoving
            .DOLocalMove(positionTargetMoving, distance)
            .SetEase(Ease.Linear)
            .SetId(ID_TWEEN)
            .OnComplete(() =>
            {
                MoveCrane();
                CheckPoint();
            });

        // The gear is reset and spun in the direction of travel, looping until KillTweenMoving
        // kills it.
        tfGear.localEulerAngles = Vector3.zero;
        tweenRotateGear = tfGear.DORotate(new Vector3(0, 0, tfMoving.localPosition.x < 0 ? -360 : 360), 3f, RotateMode.FastBeyond360)
                               .SetLoops(-1)
                               .SetEase(Ease.Linear);

        if (!isArchiveSlow)
        {
            tweenMoveBlock.timeScale = timeScaleTweenMoving;
        }
        else
        {
            isArchiveSlow = false;
        }

        // Keeps the aim marker in step with the newly chosen path.
        if (isSelectingAim)
        {
            ShowAim();
        }
    }

    /// <summary>
    /// Counts consecutive scoring drops. The streak only grows when no block hangs from the crane
    /// and the score is positive; any other call resets it to 0 and reports false.
    /// </summary>
    private void CheckPointInARow(int point)
    {
        if (currentMovingBlock == null && point > 0)
        {
            currentPointInARow++;
            OnAchievedPointInRow(true, currentPointInARow, point);

            // The fourth scoring drop in a row resets the streak to 0 and marks the next sweep.
            // Scores 3, 5, 2 and 4 give counts 1, 2, 3 and 4, then the reset.
            if (currentPointInARow >= 4)
            {
                currentPointInARow = 0;
                isArchiveSlow = true;
            }

            // A score of exactly 10 also marks the next sweep, whatever the streak.
            if(point == 10)
            {
                isArchiveSlow = true;
            }
        }
        else
        {
            OnAchievedPointInRow(false, 0,  0);
            currentPointInARow = 0;
        }
    }

    /// <summary>
    /// Shows the aim marker and turns on aim tracking for later sweeps. After a fall it only hides
    /// the marker.
    /// </summary>
    public void ShowAim()
    {
        if(isLose)
        {
            tfAim.gameObject.SetActive(false);
            return;
        }
        
        isSelectingAim = true;
        tfAim.gameObject.SetActive(true);
        // The marker only moves when there is a dropped block, since GetCurrentPositionMoving
        // reads the last one.
        if (!droppedBlock.IsNullOrEmpty())
        {
            tfAim.DOLocalMove(GetCurrentPositionMoving(), 0.2f);
        }
        
    }

    /// <summary>
    /// Clears the tower with an animation. It kills the crane tweens and coroutines, lowers the
    /// camera and crane, and flings the blocks sideways. After one second it runs Reset and then
    /// onDone.
    /// </summary>
    public void PlayAnimRemoveGameObject(Action onDone = null)
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySfxInCoroutine("effect_remove");

        var tweens = DOTween.TweensById(ID_TWEEN);
        if (tweens != null && tweens.Count > 0)
        {
            foreach (var tween in tweens)
            {
                tween.Kill();
            }
        }

        HideFirm();

        PauseTweenMoving();
        KillTweenMoving();
        
        StopAllCoroutines();

        needMoveUpCamera = false;
        tfCamera.DOLocalMoveY(0, 0.5f);
        tfMoving.DOLocalMoveY(yStart, 0.5f);
        // Each block is frozen in place, raised by 0.2 plus 0.2 per index, and straightened. Then
        // blocks alternate flying out, odd indices to x 5 and even ones to -5. Block 2 rises by
        // 0.6.
        for (int i = 0; i < droppedBlock.Count; i++)
        {
            if (droppedBlock[i].GetComponent<Rigidbody2D>())
            {
                droppedBlock[i].GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            }
            var seq = DOTween.Sequence();
            seq.Append(droppedBlock[i].transform.DOLocalMoveY(droppedBlock[i].transform.localPosition.y +0.2f + (i *0.2f), 0.2f).SetEase(Ease.Linear));
            seq.Join(droppedBlock[i].transform.DOLocalRotate(Vector3.zero, 0.2f));
            seq.AppendInterval(0.1f);
            seq.Append(droppedBlock[i].transform.DOLocalMoveX(i%2 == 1 ? 5f : -5f, 0.3f)
             .SetEase(Ease.Linear));
            seq.SetId(ID_TWEEN);
            
        }
        // One second covers the longest sequence, 0.2 + 0.1 + 0.3 = 0.6 seconds, before the blocks
        // are destroyed.
        DOVirtual.DelayedCall(1.0f, () =>
        {
            Reset();
            onDone?.Invoke();
        });
    }

    /// <summary>
    /// Hands the crane a new block only if it holds none, and pauses the sweep while doing so.
    /// </summary>
    private void SpawnBlock()
    {
        if (currentMovingBlock == null)
        {
            PauseTweenMoving();
            currentMovingBlock = SpawnBlock(currentHouseStyle, currentHouseLevelBlock);
        }
    }

    /// <summary>
    /// Kills the sweep and gear tweens and any pending scoring, so a fresh MoveCrane starts from a
    /// clean state.
    /// </summary>
    private void KillTweenMoving()
    {
        if (tweenMoveBlock != null)
        {
            tweenMoveBlock.Kill();
            tweenMoveBlock = null;
        }

        if (tweenRotateGear != null)
        {
            tweenRotateGear.Kill();
            tweenRotateGear = null;
        }

        StopDelayCall();
    }

    private void StopDelayCall()
    {
        if (enumeratorGetPoint != null)
        {
            StopCoroutine(enumeratorGetPoint);
            enumeratorGetPoint = null;
        }
    }

    /// <summary>
    /// Returns whether a sweep tween exists. Callers start a new sweep with MoveCrane when this is
    /// false.
    /// </summary>
    public bool PauseTweenMoving()
    {
        if (tweenMoveBlock != null && tweenMoveBlock.IsPlaying())
        {
            tweenMoveBlock.Pause();
        }

        if (tweenRotateGear != null && tweenRotateGear.IsPlaying())
        {
            tweenRotateGear.Pause();
        }

        return tweenMoveBlock != null;
    }

    /// <summary>
    /// Returns false when no sweep tween exists, so callers such as DropBlock fall back to
    /// MoveCrane.
    /// </summary>
    public bool ResumeTweenMoving()
    {
        if (tweenMoveBlock != null && !tweenMoveBlock.IsPlaying())
        {
            tweenMoveBlock.Play();
        }

        if (tweenRotateGear != null && !tweenRotateGear.IsPlaying())
        {
            tweenRotateGear.Play();
        }

        return tweenMoveBlock != null;
    }

    [ContextMenu("SetTimeScaleTweenMoving")]
    public void SetTimeScaleTweenMovingSlow(float slowValue, bool isSlowLongTime = true)
    {
        if (tweenMoveBlock != null && slowValue > tweenMoveBlock.timeScale)
            return;
        
        if (isSlowLongTime == true)
        {
            timeScaleTweenMoving = slowValue;
            if (tweenMoveBlock != null)
            {
                tweenMoveBlock.timeScale = timeScaleTweenMoving;
            }
        }
        else
        {
            if (tweenMoveBlock != null)
            {
                tweenMoveBlock.timeScale = slowValue;
            }
        }
       
    }

    /// <summary>
    /// After a rewind, sends the crane on toward the far end along x only, after a 0.4 second
    /// pause. This tween does not apply timeScaleTweenMoving.
    /// </summary>
    private void ResumeTweenMovingAfterRewind()
    {
        KillTweenMoving();

        float posX = tfMoving.localPosition.x < 0 ? xRight : xLeft;

        float distance = movement * Mathf.Abs(posX - tfMoving.localPosition.x);

        tweenMoveBlock = tfMoving
            .DOLocalMoveX(posX, distance)
            .SetDelay(0.4f)
            .SetEase(Ease.Linear)
            .OnStepComplete(() =>
            {
                MoveCrane();
                CheckPoint();
            })
            .SetId(ID_TWEEN);
    }

    /// <summary>
    /// Speeds up the crane for small blocks only, by shortening the full-sweep duration by 5
    /// percent per call (10 s becomes 9.5 s). It then restarts the sweep from the crane's current
    /// spot.
    /// </summary>
    private void IncreaseMovement()
    {
        if (currentHouseLevelBlock == HouseLevelBlock.SmallBlock)
        {
            durationMove *= 0.95f; //X percent => tăng dần tốc độ
            movement = durationMove / Mathf.Abs(xLeft - xRight);
            MoveCrane();
            CheckPoint();
        }
    }

    /// <summary>
    /// Called at each end of a sweep. After a fall it just halts the crane. When the last drop has
    /// landed and no block is held, it pauses the crane and scores that drop.
    /// </summary>
    private void CheckPoint()
    {
        if (isLose)
        {
            PauseTweenMoving();
            StopDelayCall();
            return;
        }

        if (currentMovingBlock == null && droppedBlock != null && droppedBlock.Count > 0)
        {
            PauseTweenMoving();
            StopDelayCall();
            enumeratorGetPoint = WaitForGetPoint();
            StartCoroutine(enumeratorGetPoint);
        }
    }

    /// <summary>
    /// Scores the last dropped block once it stops shaking. The crane stays paused afterwards;
    /// IncreaseBlock or DropBlock resume it.
    /// </summary>
    private IEnumerator WaitForGetPoint()
    {
        var blockItem = droppedBlock.Last().GetComponent<BlockItem>();
        // Bonus blocks are scored at the moment they trigger in HandleBlockTriggered, so they are
        // skipped here.
        if (blockItem.IsBonusBlock)
        {
            yield break;
        }
        
        yield return new WaitUntil(() => blockItem.IsStopShake);

        // The very first drop after a Reset scores a flat 2.
        var point = isFirstTap ? 2 : blockItem.GetPoint();
        isFirstTap = false;

        OnGetPoint(blockItem.IsBonusBlock, point, droppedBlock.Last().transform.position);
        CheckPointInARow(point);
    }

    /// <summary>
    /// Creates the block the crane will carry. The prefab is picked by size and the sprite by style
    /// and size, both as enum indices. It sets the crane arms and throw animation to match the
    /// size.
    /// </summary>
    private GameObject SpawnBlock(HouseStyle houseStyle, HouseLevelBlock houseLevelBlock)
    {
        GameObject prefabBlockItem = arrPrefabsBlock[(int)houseLevelBlock];
        animatorCrane.enabled = false;

        Transform tfSpawn;

        if (houseLevelBlock == HouseLevelBlock.SmallBlock)
        {
            tfSpawn = tfSpawnSmallBlock;
            tfCraneLeft.localEulerAngles = new Vector3(0, 0, 15);
            tfCraneRight.localEulerAngles = new Vector3(0, 180, 15);

            currentHash = hashAnimDropSmall;
        }
        else
        {
            tfSpawn = tfSpawnBigBlock;
            tfCraneLeft.localEulerAngles = new Vector3(0, 0, 2);
            tfCraneRight.localEulerAngles = new Vector3(0, 180, 2);

            currentHash = hashAnimDropBig;
        }

        var newBlock = Instantiate(prefabBlockItem, tfSpawn);
        newBlock.transform.localScale = Vector3.one;
        newBlock.transform.localPosition = Vector3.zero;
        // The block stays kinematic while carried; DropBlock makes it dynamic.
        newBlock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        BlockItem blockItem = newBlock.GetComponent<BlockItem>();
        blockItem.ImageDisplay.sprite = arrBlocks[(int)houseStyle].ArraySprite[(int)houseLevelBlock];
        blockItem.OnTrigger = () => HandleBlockTriggered(newBlock);
        blockItem.OnBlock_Falled = HandleBlockFalled;

        // Clears the trigger on the previous top block, so only the newest block reports landing
        // through HandleBlockTriggered.
        if (!droppedBlock.IsNullOrEmpty())
        {
            droppedBlock.Last().GetComponent<BlockItem>().OnTrigger = () => { };
        }

        OnSpawnBlock();
        return newBlock;
    }

    /// <summary>
    /// Runs when a block falls off the tower. It ends the streak and slowdowns, marks the game lost
    /// and cancels scoring. Recording goes on for two more seconds, so the fall can still be
    /// rewound.
    /// </summary>
    private void HandleBlockFalled()
    {
        currentPointInARow = 0;
        isArchiveSlow = false;
        timeScaleTweenMoving = 1f;
        isSelectingAim = false;
        isLose = true;
        tfAim.gameObject.SetActive(false);
        objectRayCast.gameObject.SetActive(false);

        StopDelayCall();

        OnBlockItemFalled();

        DOVirtual.DelayedCall(2f, () => StopRecord()).SetId(ID_TWEEN);
    }

    /// <summary>
    /// Runs when a dropped block first lands. DropBlock has already added it to droppedBlock, so it
    /// is the last entry.
    /// </summary>
    private void HandleBlockTriggered(GameObject block)
    {
        var blockItemComponent = block.GetComponent<BlockItem>();
        // A bonus block is frozen at once and reported with a score of 0.
        if (blockItemComponent.IsBonusBlock)
        {
            block.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            OnGetPoint(blockItemComponent.IsBonusBlock, 0, droppedBlock.Last().transform.position);
        }
        else if (droppedBlock.Count == 2)
        {
            blockItemComponent.CheckY(tfBaseBlock.localPosition.y);
        }
        else if (droppedBlock.Count > 2)
        {
            // With three or more, the block just below the new one gains 0.5 mass and discrete
            // collision, and the new block is measured against its height.
            var rb = droppedBlock[droppedBlock.Count - 2].GetComponent<Rigidbody2D>();
            if (rb)
            {
                rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
                rb.useAutoMass = false;
                rb.mass += 0.5f;
                
                
            }

            blockItemComponent.CheckY(droppedBlock[droppedBlock.Count - 2].transform.localPosition.y);

            // Every non-static block in the tower is made non-kinematic again.
            for (int i = 0; i < droppedBlock.Count; i++)
            {
                 rb = droppedBlock[i].GetComponent<Rigidbody2D>();
                if (rb && rb.bodyType != RigidbodyType2D.Static)
                {
                    rb.isKinematic = false;
                }
            }
        }

        OnBlockItemTrigger();
        // Lets the next MoveCamera call raise the view.
        needMoveUpCamera = true;
    }

    /// <summary>
    /// Places a winged bonus block beside the tower, alternating sides and stacking upward 1.35 per
    /// index. With blocks already dropped, index 0 starts at (-5.5, 0) and index 1 at (5.5, 1.35).
    /// It then slides to the tower's x and plays its wings.
    /// </summary>
    private GameObject SpawnBonusBlock(int index, HouseStyle houseStyle, HouseLevelBlock houseLevelBlock)
    {
        var prefabBlockItem = arrPrefabsBlock[(int)houseLevelBlock];
        var newBlock = Instantiate(prefabBlockItem, tfBonusBlock);
        newBlock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        newBlock.transform.localScale = Vector3.one;

        var posX = index % 2 == 0 ? positionBonusBlock.x : positionBonusBlock.x * -1f;

        // With no dropped blocks, the whole stack starts one step of 1.35 lower.
        var posY = (droppedBlock.IsNullOrEmpty() ? -1.35f : 0) + 1.35f * index;

        newBlock.transform.localPosition = new Vector3(posX, posY, 0);

        var item = newBlock.GetComponent<BlockItem>();

        var posXDest = droppedBlock.IsNullOrEmpty() ? tfBaseBlock.position.x : droppedBlock.Last().transform.position.x;
        newBlock.transform.DOMoveX(posXDest, 0.5f).OnComplete(() => item.PlayWing()).SetId(ID_TWEEN);

        item.ImageDisplay.sprite = arrBlocks[(int)houseStyle].ArraySprite[(int)houseLevelBlock];

        item.IsBonusBlock = true;

        OnSpawnBlock();
        return newBlock;
    }

    /// <summary>
    /// Raises the camera to the top block's height plus OFFSET_Y_CAMERA, once per landing. The
    /// duration is 0.4 s for one block, otherwise 0.2 s per block, so 4 blocks take 0.8 s.
    /// </summary>
    private void MoveCamera(int quantityBlock, Action onDone = null)
    {
        if (!needMoveUpCamera)
            return;

        needMoveUpCamera = false;

        var newY = droppedBlock.Last().GetComponent<BlockItem>().GetY() + OFFSET_Y_CAMERA;

        var time = quantityBlock == 1 ? 0.4f : 0.2f * quantityBlock;
        tfCamera
            .DOLocalMoveY(newY, time)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // Sets the exact final height after the tween.
                tfCamera.localPosition = new Vector3(tfCamera.localPosition.x, newY, tfCamera.localPosition.z);

                for (int i = 0; i < droppedBlock.Count; i++)
                {
                    // Calls DestroyChildObject on every block except the newest four. With 10
                    // blocks that means indices 0 through 5.
                    if (i < droppedBlock.Count - 4)
                    {
                        var item = droppedBlock[i].GetComponent<BlockItem>();
                        if (item != null)
                        {
                            item.DestroyChildObject();
                        }
                    }
                }

                onDone?.Invoke();
            })
            .SetId(ID_TWEEN);
    }

    public void ShowWing()
    {
        StartCoroutine(RoutineWing());
    }

    /// <summary>
    /// Lines up the blocks above the static block into a straight column 1.35 apart, and freezes
    /// their physics while their wings play. After half a second it hands them back to physics one
    /// by one, 0.02 s apart. The count is taken at the start, so blocks added later are left alone.
    /// </summary>
    private IEnumerator RoutineWing()
    {
        int dropCount = droppedBlock.Count;

        // Nothing moves unless at least one block sits above the static one. The wait and sound
        // stop below still run.
        if (dropCount > indexItemStatic + 1)
        {
            float posX = droppedBlock[indexItemStatic].transform.localPosition.x;
            float posY = droppedBlock[indexItemStatic].transform.localPosition.y;

            int countAbove = 1;
            for (int i = indexItemStatic + 1; i < droppedBlock.Count; i++)
            {
                var block = droppedBlock[i];

                var trans = block.transform;
                trans.localEulerAngles = Vector3.zero;
                var desPos = trans.localPosition;
                desPos.x = posX;
                desPos.y = posY + (1.35f * countAbove);
                countAbove++;

                trans.DOLocalMove(desPos, 0.2f).SetId(ID_TWEEN);

                var rb = block.GetComponent<Rigidbody2D>();
                if (rb)
                {
                    rb.bodyType = RigidbodyType2D.Kinematic;
                    rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                    rb.velocity = Vector2.zero;
                    rb.freezeRotation = true;
                }

                var item = block.GetComponent<BlockItem>();
                if (item)
                {
                    item.PlayWing();
                }
            }

            SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_wings");
        }

        yield return new WaitForSeconds(0.5f);
        SingletonBehaviour<SoundManager>.Instance.StopSfx("effect_wings");
        for (int i = indexItemStatic + 1; i < dropCount; i++)
        {
            var rb = droppedBlock[i].GetComponent<Rigidbody2D>();
            if (rb)
            {
                rb.bodyType = RigidbodyType2D.Dynamic;
            }

            var item = droppedBlock[i].GetComponent<BlockItem>();
            if (item)
            {
                item.StopWing();
            }

            yield return new WaitForSeconds(0.02f);
        }
    }

    /// <summary>
    /// Clamps the top block: it makes the tower static up to that block, then slides two clamps to
    /// its check points. The first call uses set 0; any later call before HideFirm uses set 1.
    /// </summary>
    public void ShowFirm()
    {
        var firmContainer = isShowFirm ? tfFirmContainer[1] : tfFirmContainer[0];
        var firmLeft =  isShowFirm ? tfFirmLeft[1] :   tfFirmLeft[0];
        var firmRight =  isShowFirm ? tfFirmRight[1] :   tfFirmRight[0];
        isShowFirm = true;


        SetStaticCurrentDroppedBlock();

        SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_firm");

        var currentBlock = droppedBlock.Last().GetComponent<BlockItem>();

        // The clamp container is moved to the top block's height before it is shown.
        firmContainer.position = new Vector3(firmContainer.position.x, droppedBlock[droppedBlock.Count - 1].transform.position.y, firmContainer.position.z);
        firmContainer.gameObject.SetActive(true);
        firmLeft.DOMoveX(currentBlock.TFCheckLeft.position.x, 0.25f).SetId(ID_TWEEN_FIRM);
        firmRight.DOMoveX(currentBlock.TFCheckRight.position.x, 0.25f).SetId(ID_TWEEN_FIRM);
    }

    /// <summary>
    /// Hides both clamp sets, returns their arms to x ±4, kills their tweens, and makes the next
    /// ShowFirm use set 0 again.
    /// </summary>
    private void HideFirm()
    {
        for (int i = 0; i < tfFirmContainer.Length; i++)
        {
            tfFirmContainer[i].gameObject.SetActive(false);
            tfFirmLeft[i].DOKill();
            tfFirmRight[i].DOKill();

            tfFirmLeft[i].localPosition = new Vector3(-4f, 0, 0);
            tfFirmRight[i].localPosition = new Vector3(4f, 0, 0);
            
        }
         
         
        isShowFirm = false;

        var tweens = DOTween.TweensById(ID_TWEEN_FIRM);
        if (tweens != null && tweens.Count > 0)
        {
            foreach (var tween in tweens)
            {
                tween.Kill();
            }
        }
    }

    /// <summary>
    /// Starts a fresh recording by clearing the histories here and telling every block to record as
    /// well.
    /// </summary>
    public void Record()
    {
        storeTransformCraneLeft.Clear();
        storeTransformCraneRight.Clear();
        storeTransformMoving.Clear();
        storeTransformBG.Clear();
        isRecording = true;
        isRewind = false;

        if (currentMovingBlock != null)
        {
            var blockItem = currentMovingBlock.GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StartRecord();
            }
        }

        for (int i = 0; i < droppedBlock.Count; i++)
        {
            var blockItem = droppedBlock[i].GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StartRecord();
            }
        }
    }

    /// <summary>
    /// Ends recording here and on every block; the histories are kept for Rewind.
    /// </summary>
    public void StopRecord()
    {
        isRecording = false;

        if (currentMovingBlock != null)
        {
            var blockItem = currentMovingBlock.GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StopRecord();
            }
        }

        for (int i = 0; i < droppedBlock.Count; i++)
        {
            var blockItem = droppedBlock[i].GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StopRecord();
            }
        }
    }

    /// <summary>
    /// Starts playback of the recorded frames. If no block is held, the last dropped block is taken
    /// back off the tower and hung on the crane again. Expects a prior recording and at least one
    /// block.
    /// </summary>
    public void Rewind()
    {
        animatorCrane.enabled = false;
        isRecording = false;
        isRewind = true;

        if (currentMovingBlock == null)
        {
            currentMovingBlock = droppedBlock.Last();
            droppedBlock.RemoveAt(droppedBlock.Count - 1);
        }

        var blockItemCurrentMove = currentMovingBlock.GetComponent<BlockItem>();
        if (blockItemCurrentMove != null)
        {
            blockItemCurrentMove.StartRewind(true);
        }

        for (int i = 0; i < droppedBlock.Count; i++)
        {
            var blockItem = droppedBlock[i].GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StartRewind(false);
            }
        }

        // Re-parents the block to the spawn point for its size, and restores the crane arms and
        // throw animation that SpawnBlock would set.
        if (currentMovingBlock.GetComponent<BlockItem>().HouseLevelBlock == HouseLevelBlock.SmallBlock)
        {
            currentMovingBlock.transform.parent = tfSpawnSmallBlock;
            tfCraneLeft.localEulerAngles = new Vector3(0, 0, 15);
            tfCraneRight.localEulerAngles = new Vector3(0, 180, 15);

            currentHash = hashAnimDropSmall;
        }
        else
        {
            currentMovingBlock.transform.parent = tfSpawnBigBlock;
            tfCraneLeft.localEulerAngles = new Vector3(0, 0, 2);
            tfCraneRight.localEulerAngles = new Vector3(0, 180, 2);

            currentHash = hashAnimDropBig;
        }
    }

    /// <summary>
    /// Called from Update once the histories run out. It clears the lost state, re-enables taps,
    /// ends rewind and respawns the held block on every block, then resumes the crane.
    /// </summary>
    private void StopRewind()
    {
        isLose = false;
        isRewind = false;

        objectRayCast.gameObject.SetActive(true);

        if (currentMovingBlock != null)
        {
            var blockItem = currentMovingBlock.GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StopRewind();
            }
            blockItem.Respawn();
        }

        for (int i = 0; i < droppedBlock.Count; i++)
        {
            var blockItem = droppedBlock[i].GetComponent<BlockItem>();
            if (blockItem != null)
            {
                blockItem.StopRewind();
            }
        }
        ResumeTweenMovingAfterRewind();

        OnRewindCompleted();
    }

    /// <summary>
    /// Continues play after a landing. On the first block only, that block is made static. The
    /// camera then rises and the crane gets its next block, resuming the sweep or starting a new
    /// one.
    /// </summary>
    public void IncreaseBlock()
    {
        StopRecord();
       
        if (!droppedBlock.IsNullOrEmpty()&& droppedBlock.Count == 1)
        {
            SetStaticCurrentDroppedBlock();
        }
            

        MoveCamera(1, () =>
        {
            SpawnBlock();

            if (!ResumeTweenMoving())
            {
                MoveCrane();
            }
        });
    }

    /// <summary>
    /// Drops the held block when a block is held, the game has started and the crane is inside the
    /// rect. Recording starts at the drop so a later rewind can undo it.
    /// </summary>
    public void DropBlock()
    {
        if (currentMovingBlock == null || !startGame || !rect.Contains(tfMoving.localPosition))
            return;

        if (isFirstTap)
        {
            OnDropFirstBlock();
        }

        Record();

        animatorCrane.enabled = true;
        animatorCrane.Play(currentHash, 0, 0f);

        currentMovingBlock.transform.parent = tfChildBlock;
        var rb = currentMovingBlock.GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;

        if (!droppedBlock.IsNullOrEmpty())
        {
            // The former top block stops its checks, leaving only the new block in play.
            droppedBlock.Last().GetComponent<BlockItem>().StopCheck();
        }

        droppedBlock.Add(currentMovingBlock);
        currentMovingBlock = null;
        PauseTweenMoving();
        StopDelayCall();
        // The crane pauses half a second after the drop, then resumes or starts a new sweep.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            if (!ResumeTweenMoving())
            {
                MoveCrane();
            }
        }).SetId(ID_TWEEN);
    }

    /// <summary>
    /// Returns to a start state: big blocks, crane centered at yStart, and no blocks, tweens or
    /// camera offset. The first-tap score is armed again. StartGame must run again to play.
    /// </summary>
    public void Reset()
    {
        isFirstTap = true;
        currentHouseLevelBlock = HouseLevelBlock.BigBlock;

        tfMoving.localPosition = new Vector3(0, yStart);

        // Children are destroyed from the last index down.
        Action<Transform> delete = (tf) =>
        {
            if (tf.childCount > 0)
            {
                for (int i = tf.childCount - 1; i >= 0; i--)
                {
                    Destroy(tf.GetChild(i).gameObject);
                }
            }
        };

        delete(tfSpawnBigBlock);
        delete(tfSpawnSmallBlock);

        for (int i = 0; i < droppedBlock.Count; i++)
        {
            if (droppedBlock[i] != null)
            {
                Destroy(droppedBlock[i]);
            }
        }

        droppedBlock.Clear();

        needMoveUpCamera = false;
        startGame = false;
        isLose = false;
        PauseTweenMoving();
        KillTweenMoving();

        animatorCrane.enabled = false;
        tfAim.gameObject.SetActive(false);

        if (currentMovingBlock != null)
        {
            Destroy(currentMovingBlock);
        }

        currentMovingBlock = null;

        tfCamera.localPosition = new Vector3(tfCamera.localPosition.x, 0, tfCamera.localPosition.z);
        var tweens = DOTween.TweensById(ID_TWEEN);
        if (tweens != null && tweens.Count > 0)
        {
            foreach (var tween in tweens)
            {
                tween.Kill();
            }
        }

        timeScaleTweenMoving = 1.0f;
        isSelectingAim = false;

        HideFirm();
    }

    /// <summary>
    /// Uses the style's enum value as an index into the base sprites.
    /// </summary>
    public void SetBaseBlock(HouseStyle houseStyle)
    {
        tfBaseBlock.GetComponent<SpriteRenderer>().sprite = arrSpriteBase[(int)houseStyle];
    }

    public void SetHouseStyle(HouseStyle houseStyle)
    {
        SetBaseBlock(houseStyle);
        currentHouseStyle = houseStyle;
    }

    /// <summary>
    /// Hangs the first block and lowers the crane to y 0 along the curve. Taps are accepted only
    /// after that drop finishes.
    /// </summary>
    public void StartGame()
    {
        SpawnBlock();
        currentPointInARow = 0;
        DOVirtual.DelayedCall(0.1f, () => SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_logo")).SetId(ID_TWEEN);
        tfMoving.gameObject.SetActive(true);
        tfMoving.DOLocalMoveY(0, 1).SetEase(curveDropCrane).OnComplete(() =>
        {
            objectRayCast.gameObject.SetActive(true);
            startGame = true;
        });
    }

    /// <summary>
    /// Changes size only while the current level is not SmallBlock. Once small, the level stays
    /// until Reset sets BigBlock again.
    /// </summary>
    public void UpgradeHouseLevel(HouseLevelBlock houseLevelBlock)
    {
        if (currentHouseLevelBlock != HouseLevelBlock.SmallBlock)
        {
            currentHouseLevelBlock = houseLevelBlock;
        }
    }

    /// <summary>
    /// Ends a level by clamping the top block and then dropping the given number of bonus blocks.
    /// </summary>
    public void EndLevel(int bonus)
    {
        ShowFirm();
        StartCoroutine(DropBonusBlock(bonus));
    }

    /// <summary>
    /// Spawns the bonus blocks one per frame, waits for the wing sound, then releases them to
    /// physics 0.02 s apart. It reads the last bonus block, so quantity must be at least one.
    /// </summary>
    public IEnumerator DropBonusBlock(int quantity)
    {
        yield return new WaitForSeconds(0.5f);
        List<GameObject> listBonusBlock = new List<GameObject>();
        for (int i = 0; i < quantity; i++)
        {
            var block = SpawnBonusBlock(i, currentHouseStyle, currentHouseLevelBlock);
            listBonusBlock.Add(block);

            block.GetComponent<BlockItem>().OnTrigger = () => HandleBlockTriggered(block);

            yield return new WaitForEndOfFrame();
        }

        SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_wings");
        
        yield return new WaitForSeconds(SingletonBehaviour<SoundManager>.Instance.GetSfxLength("effect_wings"));
        
        
        for (int i = 0; i < quantity; i++)
        {
            listBonusBlock[i].transform.parent = tfChildBlock;
            var rb = listBonusBlock[i].GetComponent<Rigidbody2D>();
            rb.freezeRotation = true;
            rb.bodyType = RigidbodyType2D.Dynamic;
            listBonusBlock[i].GetComponent<BlockItem>().StopWing();
            droppedBlock.Add(listBonusBlock[i]);
            yield return new WaitForSeconds(0.02f);
        }

        // Waits until the last bonus block lands, then raises the camera over quantity + 1 blocks.
        yield return new WaitUntil(() => listBonusBlock[quantity - 1].GetComponent<BlockItem>().IsTriggered);

        MoveCamera(quantity + 1, () =>
        {
            // Play continues with a new block and a faster crane only if the game is still
            // started.
            if (startGame)
            {
                HideFirm();

                SpawnBlock();
                IncreaseMovement();
            }

            OnDropBonusBlockItemCompleted();
        });
    }

    /// <summary>
    /// Freezes the tower: every block but the top one is made static and loses its BlockItem
    /// component. The top block is straightened, made static and recorded as indexItemStatic.
    /// </summary>
    public void SetStaticCurrentDroppedBlock()
    {
        for (int i = 0; i < droppedBlock.Count; i++)
        {
            if (i != droppedBlock.Count - 1)
            {
                var blockItem = droppedBlock[i].GetComponent<BlockItem>();
                if (blockItem != null)
                {
                    blockItem.SetStatic();
                    Destroy(blockItem);
                }
            }
            else
            {
                droppedBlock[i].transform.eulerAngles = Vector3.zero;
                indexItemStatic = i;
                var rb = droppedBlock[i].GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.bodyType = RigidbodyType2D.Static;
                }
            }
        }
    }

    public Vector3 GetCurrentPosition()
    {
        return droppedBlock.Last().transform.position;
    }

    /// <summary>
    /// Finds the aim marker's spot. It projects the top block onto the current sweep path, raised
    /// by 135, and then sets x to the block's local x times 100.
    /// </summary>
    public Vector3 GetCurrentPositionMoving()
    {
        
        var positionBeginTemp = positionBeginMoving;
        positionBeginTemp.y += 135;

        var positionTargetTemp = positionTargetMoving;
        positionTargetTemp.y += 135;

        var positionAim = Math3d.ProjectPointOnLineSegment(positionBeginTemp, positionTargetTemp, droppedBlock[droppedBlock.Count - 1].transform.localPosition);
        positionAim.x = droppedBlock[droppedBlock.Count - 1].transform.localPosition.x * 100;
        
        return positionAim;
    }
    
}
