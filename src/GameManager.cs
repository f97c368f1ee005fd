/*
 * Runs one race level. Awake restores the collected-ball icons, resets this level's entries in the
 * static scores table, and tags the chosen character "Player" and the rest "Opponent". Start
 * separates sprite depths and runs the countdown that clears gamePaused. Rank is called as racers
 * finish or die, and the Player's own entry triggers RaceOver. RaceOver places the remaining
 * AI_Control racers by x position, totals tournament scores, fills the panels and freezes every
 * racer, after which Update moves through the panels on clicks using gameFinished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Starts true and is cleared only at the end of Counter.
    /// </summary>
    [HideInInspector]
    public bool gamePaused = true;
    /// <summary>
    /// Racer name to finishing position, filled by Rank and by RaceOver for racers not yet placed;
    /// Rank accepts at most four entries.
    /// </summary>
    private Dictionary<string, int> ranking = new Dictionary<string, int>();
    [HideInInspector]
    public Dictionary<string, int> playersIndexes = new Dictionary<string, int>();
    /// <summary>
    /// Points for places 1 to 4, read at index position - 1, so third place scores 3; a dead racer
    /// scores 0 whatever its place.
    /// </summary>
    int[] pointsPerPlace = new int[] { 10, 5, 3, 0 };

    int playersLayer;

    public float smoothCameraSens;
    
    public float camFollowOffset;
    
    public float levelBG_Sens;
    
    public float timeScale;
    
    int pos;

    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] powerBGs;
    
    public Sprite[] positionImgs;
    
    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] characters;
    
    [Tooltip("Order: Goku, Picollo, MrSatan, Vegeta")]
    public Sprite[] playersNames;
    
    [Tooltip("Order: Cloud, Protector, SpeedUp, Spike, SuperJump")]
    public Sprite[] itemsIcons;
    
    public Transform spike;
    
    public Sound[] sounds;

    [System.Serializable]
    public struct Sound
    {
        public AudioClip[] preShoot;
        public AudioClip shoot;
        public AudioClip gotHit;
        public AudioClip[] lose;
        public AudioClip[] lose_others;
        public AudioClip win;
        public AudioClip speedup;
    }

    public AudioClip sndCloud;
    
    public AudioClip sndProtector;
    
    public AudioClip sndSuperJump;
    
    public AudioClip sndSpike;
    
    public AudioClip sndItemHit;
    
    public AudioClip sndCounter321;
    
    public AudioClip sndCounterGo;

    public static int selectedChar; //This variable goes through all levels by selected char

    /// <summary>
    /// Keyed "&lt;level&gt;_&lt;name&gt;", e.g. "Level2_Vegeta"; static so tournament points carry
    /// over between level scenes.
    /// </summary>
    public static Dictionary<string, int> scores;

    public static bool isTournament;

    private string currentLevel;

    /// <summary>
    /// 0 while racing, 1 once the leaderboard is shown, 2 once the tournament result panel is
    /// shown; Update uses it to decide what a click does.
    /// </summary>
    private int gameFinished;

    string[] pNames;

    /// <summary>
    /// Set once by RaceOver; from then on Rank and Pause do nothing.
    /// </summary>
    bool isRaceOver = false;

    void Awake()
    {
        currentLevel = SceneManager.GetActiveScene().name;

        // Pause later restores this configured value rather than 1.
        Time.timeScale = timeScale;

        SPlayerPrefs.Init();

        // Makes sure the key exists, so the GetInt in Rank reads 0 for a level never won.
        if (!SPlayerPrefs.HasKey(currentLevel + "_gotDB"))
        {
            SPlayerPrefs.SetInt(currentLevel + "_gotDB", 0, true);
        }
        
        // Shows the ball icon of each level from 1 to 7 whose flag is 1.
        for (int i = 1; i <= 7; i++)
        {
            if (SPlayerPrefs.HasKey("Level" + i + "_gotDB"))
            {
                if (SPlayerPrefs.GetInt("Level" + i + "_gotDB") == 1) // If player got Ball
                {
                    GameObject.Find("Canvas/Balls/Ball" + i).GetComponent<Image>().enabled = true;
                }
            }
        }
        
        // Level1 begins a tournament and wipes earlier totals; later levels keep them and zero
        // only their own four keys below, which also clears a replayed level's old points.
        if (scores == null || currentLevel == "Level1")
        {
            scores = new Dictionary<string, int>();
        }

        pNames = new string[] { "Goku", "Picollo", "MrSatan", "Vegeta" };

        // Create a dictionary for scores based on level name and player name
        foreach (string s in pNames)
        {
            if (!scores.ContainsKey(currentLevel + "_" + s))
                scores.Add(currentLevel + "_" + s, 0);
            else
                scores[currentLevel + "_" + s] = 0;
        }

        playersIndexes.Add("Goku", 0);
        playersIndexes.Add("Picollo", 1);
        playersIndexes.Add("MrSatan", 2);
        playersIndexes.Add("Vegeta", 3);

        playersLayer = LayerMask.NameToLayer("Players");
        // All racers share the Players layer, so they pass through each other.
        Physics2D.IgnoreLayerCollision(playersLayer, playersLayer, true);

        GameObject.Find("Canvas/Power/BG").GetComponent<Image>().sprite = powerBGs[selectedChar];

        GameObject.Find("Canvas").transform.Find("Pause/Resume").GetComponent<Button>().onClick.AddListener(() => { Pause(false); });
        
        GameObject.Find("Canvas").transform.Find("Pause/GoToMain").GetComponent<Button>().onClick.AddListener(() => { GoToMain(); });

        // The selected character swaps start spots with Vegeta, so the player always starts where
        // Vegeta stands in the scene; for case 3 no swap is needed.
        switch (selectedChar)
        {
            case 0:
                GameObject.Find("Goku").tag = "Player";
                GameObject.Find("Picollo").tag = "Opponent";
                GameObject.Find("Vegeta").tag = "Opponent";
                GameObject.Find("MrSatan").tag = "Opponent";
                Vector3 vector = GameObject.Find("Goku").transform.position;
                GameObject.Find("Goku").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = vector;
                break;
            case 1:
                GameObject.Find("Picollo").tag = "Player";
                GameObject.Find("Goku").tag = "Opponent";
                GameObject.Find("Vegeta").tag = "Opponent";
                GameObject.Find("MrSatan").tag = "Opponent";
                vector = GameObject.Find("Picollo").transform.position;
                GameObject.Find("Picollo").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = vector;
                break;
            case 2:
                GameObject.Find("MrSatan").tag = "Player";
                GameObject.Find("Picollo").tag = "Opponent";
                GameObject.Find("Vegeta").tag = "Opponent";
                GameObject.Find("Goku").tag = "Opponent";
                vector = GameObject.Find("MrSatan").transform.position;
                GameObject.Find("MrSatan").transform.position = GameObject.Find("Vegeta").transform.position;
                GameObject.Find("Vegeta").transform.position = vector;
                break;
            case 3:
                GameObject.Find("Vegeta").tag = "Player";
                GameObject.Find("Picollo").tag = "Opponent";
                GameObject.Find("Goku").tag = "Opponent";
                GameObject.Find("MrSatan").tag = "Opponent";
                break;
        }
    }

    IEnumerator Start()
    {
        int order = 1;
        foreach (GameObject opponent in GameObject.FindGameObjectsWithTag("Opponent"))
        {
            var trans = opponent.transform;
            // Pre-increment gives the first opponent a z shift of -0.02, then -0.03 and -0.04, so
            // no two opponents share a depth.
            trans.position = trans.position - Vector3.forward * 0.01f * (++order);
        }

        Transform level = GameObject.Find("Level").transform;
        // Starting at -1, the first "Tiles" child drops 0.01, the next 0.011, then 0.012.
        order = -1;
        for (int i = 0; i < level.childCount; i++)
        {
            if (level.GetChild(i).name.StartsWith("Tiles"))
            {
                Transform tile = level.GetChild(i);
                tile.position = tile.position - Vector3.up * (0.01f + ++order / 1000f);
            }
        }

        yield return new WaitForSeconds(1);

        yield return Counter();
    }

    IEnumerator Counter()
    {
        Transform counter = GameObject.Find("Canvas/Counter").transform;
        AudioSource audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();
        // Each child shows for 0.8 s; indices 0 to 2 play sndCounter321 and later ones
        // sndCounterGo. With four children, gamePaused clears after 3.2 s.
        for (int i = 0; i < counter.childCount; i++)
        {
            counter.GetChild(i).gameObject.SetActive(true);
            audio.PlayOneShot(i < 3 ? sndCounter321 : sndCounterGo);
            yield return new WaitForSeconds(0.8f);
            counter.GetChild(i).gameObject.SetActive(false);
        }

        gamePaused = false;
    }

    public void Rank(Transform p, int position, bool isDead)
    {
        // The first report for a racer counts; repeats, a fifth racer or any call after RaceOver
        // has started are ignored.
        if (ranking.ContainsKey(p.name) || ranking.Count == 4 || isRaceOver)
            return;

        ranking.Add(p.name, position);

        // E.g. a living second place stores 5 under "Level3_Goku".
        scores[currentLevel + "_" + p.name] = isDead ? 0 : pointsPerPlace[position - 1];
        if (p.tag == "Player")
        {
            // Only a living first place earns the ball, and only once; its icon comes from the
            // scene name's last character, so "Level4" enables Ball4.
            if (position == 1 && !isDead)
            {
                if (SPlayerPrefs.GetInt(currentLevel + "_gotDB") == 0) // If player has not got the Ball yet
                {
                    SPlayerPrefs.SetInt(currentLevel + "_gotDB", 1, true);
                    GameObject.Find("Canvas/Balls/Ball" + currentLevel.Substring(currentLevel.Length - 1)).GetComponent<Image>().enabled = true;
                }
            }

            // Only the Player's result ends the race; opponents who finish are just ranked.
            StartCoroutine(RaceOver(p, isDead));
        }
    }

    IEnumerator RaceOver(Transform player, bool playerIsDead)
    {
        if (isRaceOver) yield break;

        isRaceOver = true;

        if (!playerIsDead)
        {
            GameObject.Find("Main Camera/Finish").GetComponent<Animator>().Play("GoUp_Hide");
        }
        else
        {
            AudioSource audio = player.GetComponent<AudioSource>();
            while (audio.isPlaying) yield return new WaitForEndOfFrame();
            GameObject.Find("Canvas").SetActive(false);
            AdmobAds.instance.ShowInterstitial();
            GameObject.Find("Main Camera/GameOver/Window/").transform.Find("Char_" + player.name).gameObject.SetActive(true);
            GameObject.Find("Main Camera/GameOver").GetComponent<Animator>().Play("GoUp_Show");
            yield break;
        }

        GameObject.Find("Canvas").SetActive(false);

        // Living racers get their current x as deadAtXpos, so the living and the dead are compared
        // through one field.
        foreach (AI_Control ai in FindObjectsOfType<AI_Control>())
            if (!ai.isDead) ai.deadAtXpos = ai.transform.position.x;

        if (ranking.Count < 4)
            foreach (AI_Control ai in FindObjectsOfType<AI_Control>())
                if (!ranking.ContainsKey(ai.transform.name))
                {
                    // Position is one plus the number of other racers with a larger deadAtXpos;
                    // with two further right it is 3, worth pointsPerPlace[2] = 3 if alive. Equal
                    // x gives equal positions.
                    int enemyPos = 0;
                    foreach (AI_Control ai2 in FindObjectsOfType<AI_Control>())
                        if (ai2 != ai && ai2.deadAtXpos > ai.deadAtXpos)
                            enemyPos++;
                    ranking.Add(ai.transform.name, enemyPos + 1);
                    scores[currentLevel + "_" + ai.transform.name] = ai.isDead ? 0 : pointsPerPlace[enemyPos];
                }

        yield return new WaitForSeconds(2);

        Transform result = GameObject.Find("Main Camera/Result/Window").transform;
        Transform leaderboard = GameObject.Find("Main Camera/LeaderBoard/Window").transform;

        var sortedScores = new Dictionary<string, int>();

        if (isTournament)
        {
            // Sums each character's points over the Level1 to Level6 keys that exist.
            for (int i = 0; i < pNames.Length; i++)
            {
                for (int j = 1; j <= 6; j++)
                {
                    if (scores.ContainsKey("Level" + j + "_" + pNames[i]))
                    {
                        if (sortedScores.ContainsKey(pNames[i]))
                            sortedScores[pNames[i]] += scores["Level" + j + "_" + pNames[i]];
                        else
                            sortedScores.Add(pNames[i], scores["Level" + j + "_" + pNames[i]]);
                    }
                }
            }

            var tempScores = new Dictionary<string, int>(sortedScores);

            sortedScores.Clear();

            string key = string.Empty;

            // Selection sort: each pass moves the highest remaining total, with ties going to the
            // later-enumerated entry; totals are never negative, so every pass finds a key.
            while (tempScores.Count > 0)
            {
                key = string.Empty;
                int maxScore = 0;

                foreach (var item in tempScores)
                {
                    if (item.Value >= maxScore)
                    {
                        maxScore = item.Value;
                        key = item.Key;
                    }
                }

                sortedScores.Add(key, maxScore);
                tempScores.Remove(key);
            }

            foreach (var item in sortedScores)
            {
                key = item.Key;
                break;
            }

            // Winning the whole tournament on Level6 sets the Level7 flag that Awake reads.
            if (player.name == key && currentLevel == "Level6")
                SPlayerPrefs.SetInt("Level7_gotDB", 1, true);
        }

        foreach (var item in ranking)
        {
            // Leaderboard children are named by position, e.g. "1", "2".
            leaderboard.Find(item.Value + "").GetComponent<SpriteRenderer>().sprite = characters[playersIndexes[item.Key]];
        }

        if (isTournament)
        {
            int x = 0;
            foreach (var item in sortedScores)
            {
                result.Find(++x + "/txt").GetComponent<SpriteRenderer>().sprite = playersNames[playersIndexes[item.Key]];
                result.Find(x + "/Score").GetComponent<TextMesh>().text = item.Value + "";
            }
        }

        GameObject.Find("Main Camera/Finish").GetComponent<Animator>().Play("GoUp_Show");

        leaderboard.parent.GetComponent<Animator>().Play("GoUp_Show");

        // Turns on the click handling in Update.
        gameFinished = 1;

        // Stops, freezes and disables every racer, muting all but the player.
        foreach (AI_Control p in FindObjectsOfType<AI_Control>())
        {
            p.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            p.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            p.GetComponent<BoxCollider2D>().enabled = false;
            if (p.transform.tag != "Player")
                p.GetComponent<AudioSource>().mute = true;
            p.enabled = false;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Pause(Time.timeScale != 0);

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            if (gameFinished == 1)
            {
                if (isTournament)
                {
                    GameObject.Find("Main Camera/LeaderBoard").GetComponent<Animator>().Play("GoUp_Hide");
                    GameObject.Find("Main Camera/Result").GetComponent<Animator>().Play("GoUp_Show");
                    gameFinished = 2;
                }
                else
                {
                    AdmobAds.instance.ShowInterstitial();
                    Scenes.instance.LoadScene("Main");
                }
            }
            else if (gameFinished == 2)
            {
                AdmobAds.instance.ShowInterstitial();
                // The level number is the scene name's last character, so "Level3" loads "Level4"
                // and Level6 returns to Main.
                int level = int.Parse(currentLevel.Substring(currentLevel.Length - 1));
                Scenes.instance.LoadScene(level == 6 ? "Main" : "Level" + (level + 1));
            }
        }
    }

    public void Pause(bool pause)
    {
        if (isRaceOver) return;
        if (goToMain_state) return;

        if (pause)
        {
            AdmobAds.instance.ShowInterstitial();

            Time.timeScale = 0;
            GameObject.Find("Canvas").transform.Find("Pause").gameObject.SetActive(true);
        }
        else
        {
            Time.timeScale = timeScale;
            GameObject.Find("Canvas").transform.Find("Pause").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Set by GoToMain so repeated clicks start one load only and Pause stops responding.
    /// </summary>
    bool goToMain_state = false;
    public void GoToMain()
    {
        if (goToMain_state) return;

        goToMain_state = true;

        Scenes.instance.LoadScene("Main");
    }
}
