/*
 * Builds in code every scene object the game's scripts look up, together with its components and
 * inspector values. Register puts one builder per scene name into PlayMode.layouts: "Main" gets
 * the main menu with the cross-promotion, and "Level1" to "Level6" get the race. Obj is the base
 * of every builder. It walks a slash-separated path, makes any missing ancestors, and returns the
 * object. The extension helpers At, Box and Sprite then chain on that object. Art, Arts and Clip
 * make named sprites and clips, and scripts can tell them apart only by name and clip length.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The objects of each scene that the scripts look up, with their components and inspector
/// values, as the editor's scenes would hold them. All art and sound is a blank placeholder.
/// </summary>
public static class Layouts
{
    /// <summary>
    /// The order matters. Index i sets each racer's start x as 3 - i, and the per-racer arrays
    /// given to GameManager (power backgrounds, characters, names and sounds) follow this same
    /// order.
    /// </summary>
    static readonly string[] racers = { "Goku", "Picollo", "MrSatan", "Vegeta" };

    public static void Register(string promoJsonURL)
    {
        // The lambda captures promoJsonURL, so every build of "Main" hands the same URL to the
        // cross-promotion controller.
        PlayMode.layouts["Main"] = () => MainMenu(promoJsonURL);
        // All six level names share one builder, so Level1 to Level6 have identical layouts.
        for (int i = 1; i <= 6; i++) PlayMode.layouts["Level" + i] = Level;
    }

    // Makes each missing object along the path, from a root of the scene being built.
    static GameObject Obj(string path, bool active = true)
    {
        // If PlayMode.Find returns an object for the path, that object is reused. A later Obj call
        // on the same path therefore adds components to one object instead of making a second one.
        var go = PlayMode.Find(path);
        if (!go)
        {
            // For "Main Camera/GameOver" the last slash splits off "GameOver" as the name and
            // "Main Camera" as the parent path, which is built or found recursively.
            int slash = path.LastIndexOf('/');
            go = new GameObject(path.Substring(slash + 1));
            // A top-level name (no slash, index -1) gets no parent. A path that starts with '/'
            // also gets none, because its slash index is 0.
            if (slash > 0) go.transform.parent = Obj(path.Substring(0, slash)).transform;
            // The stub's parent setter keeps the world position, so a new child of the camera at z
            // = -10 would otherwise end up at local z = 10. Zeroing the local position puts the
            // child on its parent.
            go.transform.localPosition = new Vector3();
        }
        // This also runs for a reused object, so calling Obj without active = false reactivates an
        // object that was hidden.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The position is local, so it is relative to the parent that Obj attached. The method returns
    /// go so that calls can chain.
    /// </summary>
    static GameObject At(this GameObject go, float x, float y)
    {
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static T Add<T>(this GameObject go) where T : Component, new()
    {
        return go.AddComponent<T>();
    }

    /// <summary>
    /// offsetY raises the collider's centre. With height 1 and offset 0.5 the box spans from the
    /// object's position up to one unit above it.
    /// </summary>
    static BoxCollider2D Box(this GameObject go, float width, float height, bool isTrigger, float offsetY = 0)
    {
        var box = go.Add<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.offset = new Vector2(0, offsetY);
        box.isTrigger = isTrigger;
        return box;
    }

    static GameObject Sprite(this GameObject go, string name)
    {
        go.Add<SpriteRenderer>().sprite = Art(name);
        return go;
    }

    /// <summary>
    /// The 100×100 rect, at SpriteRenderer's 100 pixels per unit, makes every sprite one unit
    /// square. The sprite takes its name from the texture.
    /// </summary>
    static Sprite Art(string name)
    {
        return UnityEngine.Sprite.Create(new Texture2D(100, 100) { name = name }, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// For example, Arts("Goku_", "Selected", "Grey") returns sprites named Goku_Selected and
    /// Goku_Grey, in that order.
    /// </summary>
    static Sprite[] Arts(string prefix, params string[] names)
    {
        return names.Select(n => Art(prefix + n)).ToArray();
    }

    static AudioClip Clip(string name, float seconds)
    {
        // Mono at 44100 Hz with seconds × 44100 samples, so the clip's length comes back as the
        // seconds asked for: 1.5 gives 66150 samples, which is 1.5 s.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static GameObject Camera()
    {
        var cam = Obj("Main Camera").At(0, 0);
        // The camera is a root object, so setting position sets its local position directly and
        // moves it back to z = -10.
        cam.transform.position = new Vector3(0, 0, -10);
        // Camera.main finds the camera by this tag.
        cam.tag = "MainCamera";
        cam.Add<Camera>();
        cam.Add<AudioSource>();
        return cam;
    }

    // A sprite button with a collider and MainButtons, which reads its action from its name.
    static GameObject Button(string path)
    {
        // The sprite is named after the last path segment, so "SelectLevel/Window/Level3" gets the
        // sprite "Level3".
        var go = Obj(path).Sprite(path.Substring(path.LastIndexOf('/') + 1));
        // A non-trigger box the same one-unit size as the sprite. Every button then gets the same
        // racer sprites and clips, whatever its action.
        go.Box(1, 1, false);
        var mb = go.Add<MainButtons>();
        mb.goku = Arts("Goku_", "Selected", "Grey");
        mb.picollo = Arts("Picollo_", "Selected", "Grey");
        mb.mrSatan = Arts("MrSatan_", "Selected", "Grey");
        mb.vegeta = Arts("Vegeta_", "Selected", "Grey");
        mb.startGoku = new[] { Clip("Goku_Start", 1.5f) };
        mb.startPicollo = new[] { Clip("Picollo_Start", 1.5f) };
        mb.startMrSatan = new[] { Clip("MrSatan_Start", 1.5f) };
        mb.startVegeta = new[] { Clip("Vegeta_Start", 1.5f) };
        mb.click = Clip("Click", 0.2f);
        return go;
    }

    static void MainMenu(string promoJsonURL)
    {
        Camera();
        Obj("Scenes").Add<Scenes>();
        Obj("AdmobAds").Add<AdmobAds>();
        // An x scale of 0 makes the loading bar start empty.
        Obj("Loading/Line").Sprite("LoadingLine").transform.localScale = new Vector3(0, 1, 1);
        Button("Race");
        Button("Tournament");
        Button("ShowTutorial");
        foreach (var panel in new[] { "Note", "Tutorial", "CharacterSelection", "SelectLevel" })
        {
            Obj(panel).Add<Animator>();
            // Each panel gets its own Back button under a Window object, which Obj creates on the
            // way.
            Button(panel + "/Window/Back");
        }
        foreach (var racer in racers) Button("CharacterSelection/Window/" + racer);
        for (int i = 1; i <= 6; i++)
        {
            Button("SelectLevel/Window/Level" + i);
            // Each level's Ball starts at alpha 0.4.
            Obj("SelectLevel/Window/Level" + i + "/Ball").Add<SpriteRenderer>().color = new Color(1, 1, 1, 0.4f);
            Obj("SelectLevel/Window/Level" + i + "/Locked").Sprite("Locked");
        }
        // The 20×20 preventer starts with its collider disabled.
        Obj("CharacterSelection/Window/PlayPreventer").Box(20, 20, false).enabled = false;
        Obj("SelectLevel/Window/PlayPreventer").Box(20, 20, false).enabled = false;
        CrossPromo(promoJsonURL);
    }

    static void CrossPromo(string jsonURL)
    {
        Obj("CrossPromo").Add<CrossPromo>();
        var content = Obj("CrossPromo/CrossPromo_Canvas/Content");
        // The controller lives on Content, and all three layouts below route their Close buttons
        // to it.
        var controller = content.Add<CrossPromo_Controller>();
        controller.jsonURL = jsonURL;
        content.Add<Animator>();
        var video = Obj("CrossPromo/CrossPromo_Canvas/Content/CrossPromo_VideoPlayer");
        video.Add<VideoPlayer>();
        video.Add<AudioSource>();
        foreach (var layout in new[] { "Landscape", "Portrait", "LandscapeForPortrait" })
        {
            string path = "CrossPromo/CrossPromo_Canvas/Content/" + layout;
            var image = Obj(path + "/Image");
            image.Add<Button>();
            image.Add<Image>();
            var videoImage = Obj(path + "/Video");
            videoImage.Add<Button>();
            videoImage.Add<RawImage>();
            Obj(path + "/Borders/Top").Add<Image>();
            Obj(path + "/Borders/Bottom").Add<Image>();
            var close = Obj(path + "/Close");
            close.Add<Image>();
            // Each of the three layouts gets its own listener, and every one of them calls
            // ClosePromo on the same controller.
            close.Add<Button>().onClick.AddListener(controller.ClosePromo);
            Obj(path + "/Close/Text").Add<Text>();
            Obj(path + "/New").Add<Image>();
            // Each layout is hidden only after all of its children exist.
            Obj(path).SetActive(false);
        }
    }

    static void Level()
    {
        var gm = Obj("GameManager").Add<GameManager>();
        gm.smoothCameraSens = 5;
        gm.camFollowOffset = 3;
        gm.levelBG_Sens = 0.5f;
        gm.timeScale = 1;
        // Indexed in racers order, so entry 0 is Goku's and entry 3 is Vegeta's. The same holds
        // for characters, playersNames and sounds.
        gm.powerBGs = Arts("PowerBG_", racers);
        gm.positionImgs = Arts("Position", "1", "2", "3", "4");
        gm.characters = Arts("Char_", racers);
        gm.playersNames = Arts("Name_", racers);
        gm.itemsIcons = Arts("Item_", "Cloud", "Protector", "SpeedUp", "Spike", "SuperJump");
        gm.sounds = racers.Select(r => new GameManager.Sound
        {
            preShoot = new[] { Clip(r + "_PreShoot", 0.4f) },
            shoot = Clip(r + "_Shoot", 0.5f),
            gotHit = Clip(r + "_GotHit", 0.5f),
            lose = new[] { Clip(r + "_Lose", 1) },
            lose_others = new[] { Clip(r + "_Fall", 1) },
            win = Clip(r + "_Win", 1),
            speedup = Clip(r + "_SpeedUp", 0.5f)
        }).ToArray();
        gm.sndCloud = Clip("Cloud", 0.5f);
        gm.sndProtector = Clip("Protector", 0.5f);
        gm.sndSuperJump = Clip("SuperJump", 0.5f);
        gm.sndSpike = Clip("Spike", 0.5f);
        gm.sndItemHit = Clip("ItemHit", 0.3f);
        gm.sndCounter321 = Clip("Counter321", 0.3f);
        gm.sndCounterGo = Clip("CounterGo", 0.5f);
        var spike = Obj("Spike").Sprite("Spike");
        // The spike's 0.25-tall box, with offset 0.125, rests on its own origin.
        spike.Box(0.5f, 0.25f, false, 0.125f);
        gm.spike = PlayMode.MakePrefab(spike.transform);

        // Start places: Vegeta's is the last, so the player starts behind the rivals.
        for (int i = 0; i < racers.Length; i++)
        {
            // The start x values are 3, 2, 1 and 0 for Goku, Picollo, MrSatan and Vegeta.
            var racer = Obj(racers[i]).At(3 - i, 0).Sprite(racers[i]);
            racer.layer = LayerMask.NameToLayer("Players");
            var ai = racer.Add<AI_Control>();
            ai.moveSpeed = 300;
            ai.jumpSpeed = 500;
            ai.fillPowerFactor = 2;
            ai.stayDownTime = 1;
            var rb = racer.Add<Rigidbody2D>();
            rb.gravityScale = 2;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            // The body box spans y 0 to 1, so a racer standing at y = 0 rests on the ground's top.
            racer.Box(0.8f, 1, false, 0.5f);
            racer.Add<Animator>();
            racer.Add<AudioSource>();
            var power = Obj(racers[i] + "/Power", false);
            // The later offset replaces the one passed to Box. The 4-wide trigger then spans local
            // x 0.5 to 4.5, in front of the racer.
            power.Box(4, 1, true, 0.5f).offset = new Vector2(2.5f, 0.5f);
            Obj(racers[i] + "/Cloud", false).Sprite("Cloud");
            Obj(racers[i] + "/Protector", false).Sprite("Protector");
            // Spike_SP sits one unit behind the racer.
            Obj(racers[i] + "/Spike_SP").At(-1, 0);
            var itemTrig = Obj(racers[i] + "/ItemTrig");
            // The item trigger spans y 0 to 1.3, taller than the body, and it starts active while
            // Power, Cloud and Protector start hidden.
            itemTrig.Box(0.8f, 1.3f, true, 0.65f);
            itemTrig.Add<CollisionInChild>();
        }

        // The ground's top is at y = 0, with a gap from x = 20 to 22 and a DeathZone at its bottom.
        Obj("Level/Tiles1").At(5, -5).Sprite("Tiles").Box(30, 10, false);
        // This box spans x from 22 to 70, which leaves the two-unit gap.
        Obj("Level/Tiles2").At(46, -5).Sprite("Tiles").Box(48, 10, false);
        // The jump trigger spans x from 18 to 19.2, just before the gap that starts at 20.
        Obj("Level/JumpTrig").At(18.6f, 0.5f).Box(1.2f, 1, true);
        // A 2×2 box spanning x from 20 to 22 and y from -9 to -7, inside the gap.
        Obj("Level/DeathZone").At(21, -8).Box(2, 2, true);
        foreach (var stone in new[] { "ItemStone", "ItemStone (1)" })
        {
            // The stones stand at x = 10 and x = 30, and each area trigger sits two units before
            // its stone, at 8 and 28.
            float x = stone == "ItemStone" ? 10 : 30;
            // Both area triggers share this name and path, and Obj would look that path up and
            // reuse the first one. A new GameObject makes a separate trigger for each stone.
            var area = new GameObject("ItemStoneAreaTrig");
            area.transform.parent = Obj("Level").transform;
            area.At(x - 2, 0.5f).Box(1, 1, true);
            // The trigger is built first, at the stone's origin. When the next line moves the
            // stone to (x, 2), the trigger moves with it.
            Obj("Level/" + stone + "/ItemStoneTrig").Box(1, 1, true);
            Obj("Level/" + stone).At(x, 2).Sprite("ItemStone");
            Obj("Level/" + stone + "/ItemStone_Used", false).Sprite("ItemStone_Used");
        }
        // The finish trigger is centred at x = 50 and spans y from -3 to 7.
        Obj("Finish").At(50, 2).Box(1, 10, true);
        Obj("LevelBG").Sprite("LevelBG");

        var cam = Camera();
        cam.Add<CameraAspect>().printOrgAspect = true;
        Obj("Main Camera/Finish").Add<Animator>();
        Obj("Main Camera/GameOver").Add<Animator>();
        // The window waits below the screen, out of the racers' way, until it goes up.
        Obj("Main Camera/GameOver/Window").At(0, -20);
        // All four game-over portraits start hidden.
        foreach (var racer in racers) Obj("Main Camera/GameOver/Window/Char_" + racer, false).Sprite("GameOver_" + racer);
        Button("Main Camera/GameOver/Window/Retry");
        Button("Main Camera/GameOver/Window/Main");
        Obj("Main Camera/LeaderBoard").Add<Animator>();
        Obj("Main Camera/Result").Add<Animator>();
        for (int i = 1; i <= 4; i++)
        {
            Obj("Main Camera/LeaderBoard/Window/" + i).Add<SpriteRenderer>();
            Obj("Main Camera/Result/Window/" + i + "/txt").Add<SpriteRenderer>();
            Obj("Main Camera/Result/Window/" + i + "/Score").Add<TextMesh>();
        }

        var level = Obj("Canvas/Power/Level");
        level.Add<Image>();
        level.Add<RectTransform>().sizeDelta = new Vector2(200, 20);
        Obj("Canvas/Power/BG").Add<Image>();
        Obj("Canvas/Power/Max", false).Add<Image>();
        Obj("Canvas/Position").Add<Image>();
        Obj("Canvas/Item").Add<Image>().sprite = Art("ItemSlot");
        Obj("Canvas/Item/BG").Add<Image>().sprite = Art("ItemSlot");
        foreach (var control in new[] { "Jump", "Shoot", "UseItem" })
        {
            // UseItem starts hidden, while Jump and Shoot start shown.
            var go = Obj("Canvas/Controls/" + control, control != "UseItem");
            go.Add<Image>();
            // Each control gets one PointerDown entry, with no callback added here.
            go.Add<EventTrigger>().triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerDown });
        }
        // These children are numbered 0 to 3, while the LeaderBoard and Result slots are numbered
        // 1 to 4.
        for (int i = 0; i < 4; i++) Obj("Canvas/PlayerIsDead/" + i).Add<Animator>();
        foreach (var count in new[] { "3", "2", "1", "Go" }) Obj("Canvas/Counter/" + count, false).Add<Image>();
        // All seven balls stay active, but their images are disabled.
        for (int i = 1; i <= 7; i++) Obj("Canvas/Balls/Ball" + i).Add<Image>().enabled = false;
        Obj("Canvas/Pause/Resume").Add<Button>();
        Obj("Canvas/Pause/GoToMain").Add<Button>();
        // Pause is hidden only after its two buttons exist.
        Obj("Canvas/Pause").SetActive(false);
        Obj("Canvas/Loading/Line").Add<Image>().transform.localScale = new Vector3(0, 1, 1);
    }
}
