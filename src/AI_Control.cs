/*
 * Drives one racer in a side-scrolling race, either the player (tagged Player) or a computer
 * opponent. Start waits until the GameManager clears gamePaused, then starts power filling and a
 * once-per-second speed adjustment. FixedUpdate sets horizontal velocity while move is true, and
 * LateUpdate ranks the racer by counting opponents further right. The move flag is the shared
 * gate: knockdowns, death and shooting clear it, and jumping, shooting and AI firing check it.
 * Items come from stones reached through a child collider that forwards to OnTriggerEnter2D_Child.
 * The camera, position icon and background are updated only when isPlayer is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class AI_Control : MonoBehaviour
{
    /// <summary>
    /// Both speeds are scaled by the physics step when turned into velocity. For example, moveSpeed
    /// 300 with a 0.02 s step gives 6 units per second.
    /// </summary>
    public int moveSpeed, jumpSpeed;
    /// <summary>
    /// Each fill step adds fillPowerFactor to power. stayDownTime is the number of seconds a blast
    /// knocks the racer down; a spike hit triples it.
    /// </summary>
    public float fillPowerFactor, stayDownTime;

    private GameManager gm;
    private Rigidbody2D rb;
    /// <summary>
    /// Runs from 0 to 100, and shooting needs the full 100.
    /// </summary>
    private float power;
    private bool move;
    [HideInInspector]
    public int pos;
    private int playersLayer;
    private float halfWidth;
    private bool isPlayer;
    private RectTransform powerLevel;
    private float powerLevelWidth;
    private Transform camera;
    private float smoothCameraSens, camFollowOffset, lastXpos;
    private Image posImg;
    private Sprite[] positionImgs;
    private Transform levelBG;
    private float levelBG_Sens;
    
    /// <summary>
    /// Empty means nothing is held, and a stone grants an item only in that state.
    /// </summary>
    private string currentItem = string.Empty;
    private string[] items = new string[] { "Cloud", "Protector", "SpeedUp", "Spike", "SuperJump" };
    private bool isProtected;
    /// <summary>
    /// The count of Protector uses still running, so overlapping shields end together.
    /// </summary>
    private int shields;
    /// <summary>
    /// The baseline that AdaptSpeed resets moveSpeed to every second. SpeedUp rewrites it.
    /// </summary>
    private int orgSpeed;
    private bool isUsingCloud;
    private string moveAnimation = "Move";
    private float startMoveSpeed, startJumpSpeed, startFillPowerFactor;
    private AudioSource audio;
    private bool jumpState = true;

    [HideInInspector]
    public float deadAtXpos;
    [HideInInspector]
    public bool isDead;
    /// <summary>
    /// Filled only after the race starts, so until then LateUpdate counts nothing and pos stays 0.
    /// </summary>
    List<Transform> opponents = new List<Transform>();
    private bool isFinished;
    
    IEnumerator Start()
    {
        // initialize
        gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        rb = GetComponent<Rigidbody2D>();
        playersLayer = LayerMask.NameToLayer("Players");
        startMoveSpeed = moveSpeed;
        startJumpSpeed = jumpSpeed;
        startFillPowerFactor = fillPowerFactor;
        audio = GetComponent<AudioSource>();
        // player
        if (isPlayer = transform.tag == "Player")
        {
            powerLevel = GameObject.Find("Canvas/Power/Level").GetComponent<RectTransform>();
            powerLevelWidth = powerLevel.rect.width;
            // The bar starts empty, and its full width is kept to scale each fill step.
            powerLevel.sizeDelta = new Vector2(0, powerLevel.sizeDelta.y);
            transform.position -= Vector3.forward * 0.1f;
            camera = Camera.main.transform;
            smoothCameraSens = gm.smoothCameraSens;
            camFollowOffset = gm.camFollowOffset;
            positionImgs = gm.positionImgs;
            levelBG_Sens = gm.levelBG_Sens;
            posImg = GameObject.Find("Canvas/Position").GetComponent<Image>();
            levelBG = GameObject.Find("LevelBG").transform;

            // Each button wires its first EventTrigger entry, so every button needs at least one
            // entry.
            GameObject.Find("Canvas/Controls/Jump").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => Jump());
            GameObject.Find("Canvas/Controls/Shoot").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => Shoot());
            GameObject.Find("Canvas/Controls").transform.Find("UseItem").GetComponent<EventTrigger>().triggers[0].callback.AddListener((e) => UseItem());

            // castle level
            if (SceneManager.GetActiveScene().name == "Level6")
            {
                DOTween.Init();
                // Fades to transparent over 3 s and back again, repeating forever.
                var tween = GetComponent<SpriteRenderer>().DOFade(0, 3f).SetLoops(-1, LoopType.Yoyo);
                tween.timeScale = 1.0f;
            }
        }
        // Half the sprite width sets the span that Jump sweeps with rays.
        halfWidth = GetComponent<Renderer>().bounds.extents.x;
        
        // wait until start race 
        while (gm.gamePaused)
        { yield return new WaitForSeconds(Time.deltaTime); }
        move = true;
        
        // fill power
        if (isPlayer) { StartCoroutine(FillPower()); }
        else { yield return new WaitForSeconds(Random.Range(0.5f, 2)); StartCoroutine(FillPowerAndShoot()); }

        // find opponents
        if (!isPlayer) { opponents.Add(GameObject.FindGameObjectWithTag("Player").transform); }
        foreach (var opponent in GameObject.FindGameObjectsWithTag("Opponent"))
            if (opponent != gameObject) { opponents.Add(opponent.transform); }
        
        // Runs after opponents is filled, because AdaptSpeed copies the list once.
        StartCoroutine(AdaptSpeed());
    }

    void FixedUpdate()
    {
        if (move) { rb.velocity = new Vector2(moveSpeed * Time.deltaTime, rb.velocity.y); }
        else { rb.velocity = new Vector2(0, rb.velocity.y); }

        // Eases the camera toward the player's x plus the offset, with y fixed at 0 and z at -10.
        if (isPlayer) { camera.position = new Vector3(Mathf.Lerp(camera.position.x, transform.position.x + camFollowOffset, Time.deltaTime * smoothCameraSens), 0, -10); }
        // LateUpdate compares against this, so the background scrolls only while the player moves
        // right.
        if (isPlayer) { lastXpos = transform.position.x; }

        if (isPlayer)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow)) { Jump(); }
            if (Input.GetKeyDown(KeyCode.LeftShift)) { Shoot(); }
        }
    }
    
    private void LateUpdate()
    {
        // calculate position
        int newPos = 0;
        // Example: with opponents at x 5 and 12 and this racer at 8, pos becomes 1, second place.
        // An opponent at an equal x does not count.
        foreach (var opponent in opponents)
            if (opponent.position.x > transform.position.x)
                newPos++;
        pos = newPos;

        // positionImgs is indexed by pos, so it needs one sprite for each possible place.
        if (isPlayer) { posImg.sprite = positionImgs[pos]; }
        if (isPlayer && transform.position.x > lastXpos)
        { levelBG.position += -Vector3.right * Time.deltaTime * levelBG_Sens; }
    }

    IEnumerator OnTriggerEnter2D(Collider2D other)
    {
        // dead zone
        if (other.name == "DeathZone")
        {
            // freeze player
            move = false;
            // Freezing the body and disabling the collider stops falling and any further contacts.
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
            rb.velocity = Vector2.zero;
            GetComponent<BoxCollider2D>().enabled = false;
            isDead = true;
            
            // handle effects
            GameObject.Find("Canvas/PlayerIsDead/" + gm.playersIndexes[name]).GetComponent<Animator>().Play("Show");
            if (isPlayer) { GameObject.Find("Canvas/Controls").SetActive(false); }

            // play dead sound
            PlayAudio(gm.sounds[gm.playersIndexes[name]].lose_others[Random.Range(0, gm.sounds[gm.playersIndexes[name]].lose_others.Length)]);
            yield return new WaitForSeconds(1);
            
            if (!isPlayer)
            {
                deadAtXpos = transform.position.x;
                // The AI racer is parked at x 0, and deadAtXpos keeps where it died.
                transform.position = new Vector3(0, transform.position.y, transform.position.z);
            }
           
            if (isPlayer)
            {
                // rank
                gm.Rank(transform, pos + 1, true);

                // opponents end game effects
                foreach (var opponent in opponents)
                {
                    opponent.GetComponent<AudioSource>().mute = true;
                }
                // Opponents are muted at once and then stopped a second later: frozen, collider
                // off, script disabled and coroutines halted.
                yield return new WaitForSeconds(1);
                foreach (var opponent in opponents)
                {
                    opponent.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
                    opponent.GetComponent<BoxCollider2D>().enabled = false;
                    opponent.GetComponent<AI_Control>().enabled = false;
                    opponent.GetComponent<AI_Control>().StopAllCoroutines();
                }
            }
            // Ends this racer's power, speed and item coroutines, along with this one.
            StopAllCoroutines();
        }
        // finish
        else if (other.name == "Finish" && !isFinished)
        {
            if (isPlayer)
            {
                // win effects
                if (pos == 0) { PlayAudio(gm.sounds[gm.playersIndexes[name]].win); }
                else { PlayAudio(gm.sounds[gm.playersIndexes[name]].lose[Random.Range(0, gm.sounds[gm.playersIndexes[name]].lose.Length)]); }
                foreach (var opponent in opponents)
                {
                    opponent.GetComponent<AudioSource>().mute = true;
                }
            }

            // set finish
            isFinished = true;

            // rank
            gm.Rank(transform, pos + 1, false);
        }
    }

    IEnumerator OnCollisionEnter2D(Collision2D other)
    {
        // spike
        if (other.transform.name.StartsWith("Spike") && !isProtected)
        {
            Destroy(other.gameObject);
            move = false;
            GetComponent<Animator>().Play("GotHit");
            PlayAudio(gm.sounds[gm.playersIndexes[name]].gotHit);
            yield return new WaitForSeconds(stayDownTime * 3);
            GetComponent<Animator>().Play(moveAnimation);
            move = true;
        }
    }

    IEnumerator OnTriggerStay2D(Collider2D other)
    {
        // power
        if (other.name == "Power" && other.transform.parent != transform && move && !isProtected)
        {
            move = false;
            GetComponent<Animator>().Play("GotHit");
            PlayAudio(gm.sounds[gm.playersIndexes[name]].gotHit);
            yield return new WaitForSeconds(stayDownTime);
            GetComponent<Animator>().Play(moveAnimation);
            move = true;
        }
       
        // AI racers jump 0.1 to 0.2 s after touching a JumpTrig. Jump acts only when its rays find
        // ground.
        if (!isPlayer && other.name.StartsWith("JumpTrig"))
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            Jump();
        }
    }

    public IEnumerator OnTriggerEnter2D_Child(Collider2D other)
    {
        // Stones are ignored while an item is held.
        if (currentItem == string.Empty)
        {
            // item
            if (!isPlayer && other.name == "ItemStoneAreaTrig")
            {
                yield return new WaitForSeconds(Random.Range(0.15f, 0.25f));
                // The jump is skipped if the stone area was destroyed during the delay.
                if (other) { Jump(); }
            }
            else if (other.name == "ItemStoneTrig")
            {
                // Stops if the stone or its used replacement is gone, for example because another
                // racer took it first.
                if (!other || !other.transform.parent || !other.transform.parent.Find("ItemStone_Used")) { yield break; }

                other.transform.parent.Find("ItemStone_Used").gameObject.SetActive(true);
                // The used stone is moved to the grandparent before the stone is destroyed, so the
                // replacement survives.
                other.transform.parent.Find("ItemStone_Used").parent = other.transform.parent.parent;
                Destroy(other.transform.parent.gameObject);
                
                // The integer overload excludes the upper bound, giving 0 to 4. The same index
                // picks the icon, so itemsIcons must follow the order of items.
                int rnd = Random.Range(0, items.Length);
                currentItem = items[rnd];
                PlayAudio(gm.sndItemHit);

                if (isPlayer)
                {
                    GameObject.Find("Canvas/Item").GetComponent<Image>().sprite = gm.itemsIcons[rnd];
                    GameObject.Find("Canvas/Controls").transform.Find("UseItem").gameObject.SetActive(true);
                }
                else
                {
                    // AI racers use the item 2 to 6 s after getting it.
                    yield return new WaitForSeconds(Random.Range(2f, 6f));
                    StartCoroutine(UseItem_());
                }
            }
        }
    }

    public void Jump()
    {
        // Refused while stopped, mid-call or riding the cloud.
        if (!move || !jumpState || isUsingCloud) { return; }

        jumpState = false;
        // A mask of every layer except Players.
        int mask = 1 << playersLayer;
        mask = ~mask;
        // Rays are cast every 0.1 units across the body width, from -halfWidth up to halfWidth. Each one
        // looks 0.25 units down and ignores the Players layer, so standing on another racer does
        // not count as ground.
        for (float i = -halfWidth; i < halfWidth; i += 0.1f)
        {
            var hit = Physics2D.Raycast(new Vector2(transform.position.x + i, transform.position.y), -Vector2.up, 0.25f, mask);
            // The first ray that hits sets upward velocity and ends the sweep. If no ray hits, the
            // racer is airborne and nothing happens.
            if (hit) { rb.velocity = new Vector2(rb.velocity.x, jumpSpeed * Time.fixedDeltaTime); break; }
        }
        jumpState = true;
    }

    IEnumerator FillPower()
    {
        while (power < 100)
        {
            // Example: factor 2 with a 300-wide bar adds 2 to power and 6 to the width per step,
            // so it fills in 50 steps.
            float delta = fillPowerFactor * powerLevelWidth / 100;
            power += fillPowerFactor;
            powerLevel.sizeDelta += Vector2.right * delta;
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // Snaps the bar to full width in case the last step overshot.
        powerLevel.sizeDelta = new Vector2(powerLevelWidth, powerLevel.sizeDelta.y);
        powerLevel.parent.Find("Max").gameObject.SetActive(true);
    }

    public void Shoot()
    {
        if (!move) { return; }
        if (power < 100) { return; }

        power = 0;
        powerLevel.sizeDelta = new Vector2(0, powerLevel.sizeDelta.y);
        powerLevel.parent.Find("Max").gameObject.SetActive(false);

        StartCoroutine(Shoot_());
    }

    IEnumerator Shoot_()
    {
        // The charge-up delay depends on the character's name; any other name gets 0.583 s.
        float chargingAnimDelay = name == "Goku" ? 0.25f : (name == "Picollo" || name == "MrSatan" ? 0.33f : 0.583f);

        GetComponent<Animator>().Play("PowerCharging");

        var clip = gm.sounds[gm.playersIndexes[name]].preShoot[Random.Range(0, gm.sounds[gm.playersIndexes[name]].preShoot.Length)];
        if (name != "MrSatan") { PlayAudio(clip); }
        // Waits for the longer of the delay and the clip. For example, a 0.25 s delay with a 0.8 s
        // clip waits 0.8 s. MrSatan plays no pre-shoot clip and waits only the delay.
        yield return new WaitForSeconds(name != "MrSatan" ? chargingAnimDelay + Mathf.Max(0, clip.length - chargingAnimDelay) : chargingAnimDelay);

        PlayAudio(gm.sounds[gm.playersIndexes[name]].shoot);
        GetComponent<Animator>().Play("PowerShooting");
        // The Power child is the blast that other racers detect in OnTriggerStay2D.
        transform.Find("Power").gameObject.SetActive(true);

        float timeNow = Time.time;
        // The blast lasts up to 2 s, and ends early if this racer is knocked down.
        while (Time.time < timeNow + 2 && move)
        { yield return new WaitForSeconds(Time.deltaTime); }
        
        transform.Find("Power").gameObject.SetActive(false);
        GetComponent<Animator>().Play(moveAnimation);

        if (isPlayer) { StartCoroutine(FillPower()); }
        else { StartCoroutine(FillPowerAndShoot()); }
    }

    IEnumerator FillPowerAndShoot()
    {
        power = 0;
        // Waits roughly as long as the bar would take to fill. Factor 2 needs 50 steps, which is 1
        // s at a 0.02 s frame.
        yield return new WaitForSeconds(100 / fillPowerFactor * Time.deltaTime);
        yield return new WaitForSeconds(Random.Range(2f, 15f));
        // AI racers never fire while leading or stopped, and they recheck every 1 to 2 s.
        while (pos == 0 || !move)
        {
            yield return new WaitForSeconds(Random.Range(1f, 2f));
        }
        StartCoroutine(Shoot_());
    }

    IEnumerator AdaptSpeed()
    {
        orgSpeed = moveSpeed;

        List<AI_Control> pControls = new List<AI_Control>();
        foreach (var opponent in opponents)
        {
            pControls.Add(opponent.GetComponent<AI_Control>());
        }

        while (true)
        {
            // orgSpeed unless the racer one place ahead is far away; the leader has none ahead.
            moveSpeed = orgSpeed;
            foreach (var pControl in pControls)
            {
                if (pControl.pos == pos - 1)
                {
                    if (Mathf.Abs(pControl.transform.position.x - transform.position.x) > 10)
                    {
                        // Example: in third place (pos 2), when the second-place racer is over 10
                        // units away, speed becomes orgSpeed + 15.
                        moveSpeed = orgSpeed + 5 * (pos + 1);
                    }
                    break;
                }
            }
            yield return new WaitForSeconds(1);
        }
    }
    
    public void UseItem()
    {
        if (currentItem == string.Empty || isUsingCloud) { return; }

        // Clears the held-item icon back to its background sprite.
        GameObject.Find("Canvas/Item").GetComponent<Image>().sprite = GameObject.Find("Canvas/Item/BG").GetComponent<Image>().sprite;
        GameObject.Find("Canvas/Controls").transform.Find("UseItem").gameObject.SetActive(false);

        StartCoroutine(UseItem_());
    }

    IEnumerator UseItem_()
    {
        if (isUsingCloud) { yield break; }

        string usedItem = currentItem;
        currentItem = string.Empty;
        switch (usedItem)
        {
            case "Cloud":
                // The racer floats free of physics, rising to y -0.5 if lower, then slides right
                // until leading. Jump and UseItem refuse while isUsingCloud is set.
                isUsingCloud = true;
                transform.Find("Cloud").gameObject.SetActive(true);
                rb.constraints = RigidbodyConstraints2D.FreezeAll;
                GetComponent<BoxCollider2D>().enabled = false;
                PlayAudio(gm.sndCloud);
                if (transform.position.y < -0.5f)
                {
                    Vector3 dest = new Vector3(transform.position.x, -0.5f, transform.position.z);
                    while (Vector3.Distance(transform.position, dest) > 0.1f)
                    {
                        transform.position += (dest - transform.position).normalized * Time.fixedDeltaTime * 10;
                        yield return new WaitForSeconds(Time.deltaTime);
                    }
                }
                while (pos > 0)
                {
                    transform.position += Vector3.right * Time.deltaTime * 10;
                    yield return new WaitForSeconds(0.007f);
                }
                transform.Find("Cloud").gameObject.SetActive(false);
                // Unfreezes the body, keeping only rotation frozen.
                rb.constraints = RigidbodyConstraints2D.FreezeRotation;
                GetComponent<BoxCollider2D>().enabled = true;
                isUsingCloud = false;
                break;
            case "Protector":
                transform.Find("Protector").gameObject.SetActive(true);
                // While protected, power fills by 0.5 per step.
                fillPowerFactor = 0.5f;
                isProtected = true;
                PlayAudio(gm.sndProtector);
                shields++;
                yield return new WaitForSeconds(7);
                // A shield used while this one ran keeps the protection until it ends too.
                if (--shields > 0) { break; }
                isProtected = false;
                fillPowerFactor = startFillPowerFactor;
                transform.Find("Protector").gameObject.SetActive(false);
                break;
            case "SpeedUp":
                moveAnimation = "Speedup";
                GetComponent<Animator>().Play(moveAnimation);
                // Setting orgSpeed too keeps AdaptSpeed's per-second reset at the boosted value.
                // For example, a start speed of 300 becomes 400 for 4 s.
                moveSpeed = orgSpeed = (int)startMoveSpeed + 100;
                PlayAudio(gm.sounds[gm.playersIndexes[name]].speedup);
                yield return new WaitForSeconds(4);
                moveSpeed = orgSpeed = (int)startMoveSpeed;
                moveAnimation = "Move";
                GetComponent<Animator>().Play(moveAnimation);
                break;
            case "Spike":
                PlayAudio(gm.sndSpike);
                // Racers that later hit the spawned spike go down through OnCollisionEnter2D.
                Instantiate(gm.spike, transform.Find("Spike_SP").position, Quaternion.identity);
                break;
            case "SuperJump":
                // Adds 100 to jump strength for 12 s.
                jumpSpeed = (int)startJumpSpeed + 100;
                PlayAudio(gm.sndSuperJump);
                yield return new WaitForSeconds(12);
                jumpSpeed = (int)startJumpSpeed;
                break;
        }
    }

    void PlayAudio(AudioClip clip)
    {
        // Skips missing clips and all sound after this racer finishes.
        if (!clip || isFinished) { return; }
        audio.PlayOneShot(clip);
    }
}
