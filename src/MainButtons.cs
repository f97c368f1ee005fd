/*
 * Handles clicks on menu sprites and picks its behaviour from the clicked GameObject's name. Mode
 * buttons set GameManager.isTournament, and character portraits set GameManager.selectedChar and
 * swap highlight sprites. A level pick, or a character pick in tournament mode, starts a scene
 * load that is held until the voice line on the shared main-camera AudioSource ends. On the object
 * named "Race", Start also restores menu state: the first-launch note, level unlocks and won
 * balls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class MainButtons : MonoBehaviour
{
    public Sprite[] goku;
    public Sprite[] picollo;
    public Sprite[] mrSatan;
    public Sprite[] vegeta;

    public AudioClip[] startGoku;
    public AudioClip[] startPicollo;
    public AudioClip[] startMrSatan;
    public AudioClip[] startVegeta;

    public AudioClip click;

    AudioSource audio;

    List<string> characters = new List<string>() { "Goku", "Picollo", "MrSatan", "Vegeta" };

    /// <summary>
    /// Static, so it stays false for the rest of the process and the promo is skipped only on the
    /// first menu visit.
    /// </summary>
    static bool isFirstLaunch = true;

    void Start()
    {
        SPlayerPrefs.Init(); //Initialization of PlayerPrefs

        // Only the "Race" instance runs the setup, so it happens once per menu load.
        if (name == "Race")
        {
            if (!SPlayerPrefs.HasKey("FirstLaunchEver"))
            {
                SPlayerPrefs.SetBool("FirstLaunchEver", true, false);
                GameObject.Find("Note").GetComponent<Animator>().Play("GoUp_Show");
            }

            if (isFirstLaunch) isFirstLaunch = false;
            else CrossPromo.instance.ShowPromo();

            // A level left through its pause menu still has timeScale 0, which would stall menu
            // animations and WaitForSeconds.
            Time.timeScale = 1;

            Transform t = GameObject.Find("SelectLevel/Window").transform;
            // Level i opens only when level i-1's ball flag is 1; Level1 is outside the loop and
            // never locked. The previous level's ball turns opaque, and on the last pass Level6's
            // own ball does too.
            for (int i = 2; i <= 6; i++)
            {
                bool enable = SPlayerPrefs.HasKey("Level" + (i - 1) + "_gotDB") && SPlayerPrefs.GetInt("Level" + (i - 1) + "_gotDB") == 1;
                t.Find("Level" + i).GetComponent<BoxCollider2D>().enabled = enable;
                t.Find("Level" + i + "/Locked").gameObject.SetActive(!enable);

                if (SPlayerPrefs.HasKey("Level" + (i - 1) + "_gotDB") && SPlayerPrefs.GetInt("Level" + (i - 1) + "_gotDB") == 1) // If player got Ball
                {
                    Color c = t.Find("Level" + (i - 1) + "/Ball").GetComponent<SpriteRenderer>().color;
                    t.Find("Level" + (i - 1) + "/Ball").GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, 1);
                }

                if (i == 6 && SPlayerPrefs.HasKey("Level" + i + "_gotDB") && SPlayerPrefs.GetInt("Level" + i + "_gotDB") == 1) // If player got Ball
                {
                    Color c = t.Find("Level" + i + "/Ball").GetComponent<SpriteRenderer>().color;
                    t.Find("Level" + i + "/Ball").GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, 1);
                }
            }
        }

        audio = Camera.main.GetComponent<AudioSource>();
    }

    void PlayAudio(AudioClip clip)
    {
        // A null clip is skipped; otherwise the new clip replaces whatever the shared source was
        // playing.
        if (!clip) return;

        audio.clip = clip;
        audio.Play();
    }

    IEnumerator OnMouseDown()
    {
        // Sprite buttons flash gray for 0.1 s, except character portraits and anything under Note;
        // Level buttons flash without the click sound.
        if (GetComponent<SpriteRenderer>() && !characters.Contains(name) && transform.root.name != "Note")
        {
            if (!name.StartsWith("Level")) PlayAudio(click);
            GetComponent<SpriteRenderer>().color = Color.gray;
            yield return new WaitForSeconds(0.1f);
            GetComponent<SpriteRenderer>().color = Color.white;
        }

        switch (name)
        {
            case "Tournament":
                GameManager.isTournament = true;
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "Race":
                GameManager.isTournament = false;
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "ShowTutorial":
                GameObject.Find("Tutorial").GetComponent<Animator>().Play("GoUp_Show");
                break;
            case "Back":
                // Backing out of character selection in tournament mode clears the mode; from
                // SelectLevel, character selection comes back up. Either way the button's root
                // panel hides.
                if (transform.root.name == "CharacterSelection" && GameManager.isTournament)
                {
                    GameManager.isTournament = false;
                } else if (transform.root.name == "SelectLevel")
                {
                    GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Show");
                    GameObject.Find("SelectLevel").GetComponent<Animator>().Play("GoUp_Hide");
                }
                transform.root.GetComponent<Animator>().Play("GoUp_Hide");
                break;
            case "Goku":
                // The picked portrait gets sprite 0 and the others sprite 1; the integer
                // Random.Range excludes its upper bound, so any clip in the array can play.
                GetComponent<SpriteRenderer>().sprite = goku[0];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 0;
                PlayAudio(startGoku[Random.Range(0, startGoku.Length)]);
                break;
            case "Picollo":
                GetComponent<SpriteRenderer>().sprite = picollo[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 1;
                PlayAudio(startPicollo[Random.Range(0, startPicollo.Length)]);
                break;
            case "MrSatan":
                GetComponent<SpriteRenderer>().sprite = mrSatan[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("Vegeta").GetComponent<SpriteRenderer>().sprite = vegeta[1];
                GameManager.selectedChar = 2;
                PlayAudio(startMrSatan[Random.Range(0, startMrSatan.Length)]);
                break;
            case "Vegeta":
                GetComponent<SpriteRenderer>().sprite = vegeta[0];
                GameObject.Find("Goku").GetComponent<SpriteRenderer>().sprite = goku[1];
                GameObject.Find("Picollo").GetComponent<SpriteRenderer>().sprite = picollo[1];
                GameObject.Find("MrSatan").GetComponent<SpriteRenderer>().sprite = mrSatan[1];
                GameManager.selectedChar = 3;
                PlayAudio(startVegeta[Random.Range(0, startVegeta.Length)]);
                break;
            case "Retry":
                // Waits for the player's audio to finish before reloading.
                AudioSource audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();
                while (audio.isPlaying) yield return new WaitForEndOfFrame();
                Scenes.instance.LoadScene(SceneManager.GetActiveScene().name);
                break;
            case "Main":
                audio = GameObject.FindGameObjectWithTag("Player").GetComponent<AudioSource>();
                while (audio.isPlaying) yield return new WaitForEndOfFrame();
                Scenes.instance.LoadScene("Main");
                break;
        }

        if (characters.Contains(name))
        {
            // In a tournament a character pick starts Level1 directly; otherwise it opens level
            // selection.
            if (GameManager.isTournament)
            {
                // PlayPreventer's collider is enabled to catch further clicks while the load
                // waits.
                GameObject.Find("CharacterSelection/Window/PlayPreventer").GetComponent<BoxCollider2D>().enabled = true;
                
                // Loads with activation held, then activates once the character's voice line on
                // the shared source ends.
                Scenes.instance.LoadScene("Level1", false);

                while (this.audio.isPlaying) yield return new WaitForEndOfFrame();

                Scenes.instance.ActivateScene();
            }
            else
            {
                GameObject.Find("CharacterSelection").GetComponent<Animator>().Play("GoUp_Hide");
                GameObject.Find("SelectLevel").GetComponent<Animator>().Play("GoUp_Show");
            }
        }

        if (name.StartsWith("Level"))
        {
            GameObject.Find("SelectLevel/Window/PlayPreventer").GetComponent<BoxCollider2D>().enabled = true;

            // Level button names match scene names, e.g. "Level3".
            Scenes.instance.LoadScene(name, false);

            while (this.audio.isPlaying) yield return new WaitForEndOfFrame();

            Scenes.instance.ActivateScene();
        }
    }
}
