using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WhiteCat.Paths;
using static Host.Assets;
using static Host.Build;
using static Host.World;

namespace Host
{
    /// <summary>
    /// The game scene (MASTERscene): World plus the wave cycle (WaveManager with its special destructible events,
    /// IntroManager, LevelGenerationManager), the commander ships, the look hints, the background ships, the wave
    /// HUD and popups, and the menu screens (perk selection, wave end, pause, game over, highscore entry).
    /// Names for the input: GazeLeft, GazeRight (look hints); Bomb(Clone) (bombs); WaveEndNextButton; PerkButton1-3;
    /// PerkTutorialContinueButton; ContinueButton, BackToMenuButton (pause); GameOverMenuButton, GameOverRestartButton;
    /// LetterA-LetterZ (highscore initials).
    /// </summary>
    public static class MasterScene
    {
        public static void Build()
        {
            // World.Build comes first: every later step hangs objects off its rig, planet, HUD,
            // camera parent and panels.
            var w = World.Build();
            var rig = w.CameraRig.transform;
            var level = Go("Level");
            // The generated level goes under Level, which is also switched off with the planet's
            // first child when the planet explodes.
            w.Planet.AddComponent<LevelGenerationManager>().Set("_levelStructureRoot", level.transform);

            // Special destructible events: wave 0 blows up a structure after the look to the left and brings commander
            // ship 0; the worm wave (2) blows up another before the worm comes; wave 3 brings commander ship 1.
            var events = new List<WaveManager.SpecialDestructionSettings>
            {
                new WaveManager.SpecialDestructionSettings { Wave = 0, StartType = WaveManager.SpecialDestructionSettings.Location.BeforeWaveStart, CommanderShipToUseAfterEvent = 0 },
                new WaveManager.SpecialDestructionSettings { Wave = 2, StartType = WaveManager.SpecialDestructionSettings.Location.BeforeWaveStart, CommanderShipToUseAfterEvent = -1 },
                new WaveManager.SpecialDestructionSettings { Wave = 3, StartType = WaveManager.SpecialDestructionSettings.Location.BeforeWaveStart, CommanderShipToUseAfterEvent = 1, NoDestruction = true },
            };
            // The walking bomb prefab is taken as the last of EnemyPrefabs, so that list must keep
            // it at the end.
            Go<WaveManager>("WaveManager").Set("_explodeBarRenderer", Rend(Go("ExplodeBar", w.Hud)).renderer).Set("_waveEndSound", Clip("WaveEnd"))
                .Set("_disableOnPlanetExplode", new[] { w.Planet.transform.GetChild(0).gameObject, level })
                .Set("_planetExplodeParticlePrefab", Resources.Load<GameObject>("Effects/FXExplosionPlanet")).Set("_waveStartSound", Clip("WaveStart"))
                .Set("_cameraParent", w.CameraParent).Set("_specialDestructibleEvents", events).Set("_specialDestructibleExplosionSound", Clip("SpecialExplosion", 2))
                .Set("_walkingBombPrefab", EnemyPrefabs.Last()).Set("_3sLoop", Clip("ThreeSecondsLoop", 3));
            // Event indices follow the order of the events list, not the wave number. Event 1
            // belongs to wave 2 (the worm), and Event 2 to wave 3, which has no destruction and
            // only finishes. Each clip lasts until its latest event: 3 s, 3 s and 2 s.
            Event(0, (1.5f, "SpecialWaveExplosionTrigger", null), (2, "SpawnBomb", null), (3, "SpecialWaveFinished", 350f));
            Event(1, (1, "SpecialWormAppear", null), (1.5f, "SpecialWaveExplosionTrigger", null), (2.5f, "SpecialBombSpawn", null), (3, "SpecialWaveFinished", 0f));
            Event(2, (2, "SpecialWaveFinished", 350f));
            Go<IntroManager>("IntroManager");
            // Ship indices match CommanderShipToUseAfterEvent above: ship 0 after wave 0, ship 1
            // after wave 3.
            Ship(0);
            Ship(1);

            // Look hints: an arrow and a text per side, and the gaze targets left and right of the view.
            var look = Go<LookIndicator>("LookIndicator", rig);
            GazeTrigger Gaze(string name, float x)
            {
                var g = Go<GazeTrigger>(name, rig);
                // The targets sit 120 ahead of the rig and 150 to either side, so the player has
                // to turn the head to reach one.
                g.transform.localPosition = new Vector3(x, 0, 120);
                return g;
            }
            look.Set("_warnLeftIndicator", Go<Image>("LookLeftArrow", look.transform)).Set("_warnRightIndicator", Go<Image>("LookRightArrow", look.transform))
                .Set("_leftTextStuff", new[] { Hint("LookLeftText", "Look left", look.transform) }).Set("_rightTextStuff", new[] { Hint("LookRightText", "Look right", look.transform) })
                .Set("_leftGazeTrigger", Gaze("GazeLeft", -150)).Set("_rightGazeTrigger", Gaze("GazeRight", 150));

            // Background ships along open paths through the sky.
            var envi = Go<EnviShipsManager>("EnviShips");
            var paths = new BezierPath[3];
            var ships = new MoveAlongPath[2];
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = Go<BezierPath>("EnviPath" + i, envi.transform);
                paths[i].gameObject.AddComponent<RotationKeyframeList>();
                // Each path is the previous one turned by a further 120° about y and 30° about z.
                // For i = 0 it runs from (-400, 150, 0) to (400, 150, 0), with handles 0.3 of that
                // start vector (about 128 long).
                var from = Quaternion.Euler(0, 120 * i, 30 * i) * new Vector3(-400, 150, 0);
                paths[i].InsertNode(0, from, -from * 0.3f, from * 0.3f, false, Space.World);
                paths[i].InsertNode(1, -from + new Vector3(0, 300, 0), from * 0.3f, -from * 0.3f, false, Space.World);
                // The two inserts push any nodes the path already held to index 2 and up. Two
                // removals at 2 then leave only the inserted nodes, provided the path started with
                // two.
                paths[i].RemoveNode(2);
                paths[i].RemoveNode(2);
            }
            for (int i = 0; i < ships.Length; i++)
            {
                var ship = Go<MoveAlongPathWithSpeed>("EnviShip" + i, envi.transform);
                ship.speed = 40;
                Go<ShipHover>("Model", ship.transform);
                ships[i] = ship;
            }
            envi.Set("_paths", paths).Set("_ships", ships);

            // Wave HUD: intro countdown, outro, timers, popups, wave number and score.
            TextMesh T(string name, Transform parent) => Go<TextMesh>(name, parent);
            // Ts and Rs wrap a single object in an array because those fields take arrays; where a
            // field takes one renderer, [0] unwraps it.
            TextMesh[] Ts(string name, Transform parent) => new[] { T(name, parent) };
            MeshRenderer[] Rs(string name, Transform parent) => new[] { Rend(Go(name, parent)).renderer };
            // Linear from 0 to 1 over a time of 1, shared by several fades; the boss fade below
            // takes 3.
            var fade = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            var intro = Go<WaveIntro>("WaveIntro", rig);
            var it = intro.transform;
            intro.Set("_waveText", T("WaveIntroText", it)).Set("_additionalRenderer", Rs("WaveIntroBox", it)).Set("_goText", Ts("GoText", it))
                .Set("_bossText", Ts("BossText", it)).Set("_bossTextSubline", Ts("BossSubline", it)).Set("_countdown3Text", Ts("Countdown3", it))
                .Set("_countdown2Text", Ts("Countdown2", it)).Set("_countdown1Text", Ts("Countdown1", it)).Set("_countdown3Sound", Clip("Countdown3"))
                .Set("_countdown2Sound", Clip("Countdown2")).Set("_countdown1Sound", Clip("Countdown1")).Set("_goSound", Clip("Go")).Set("_goFadeOut", fade)
                .Set("_goBossFadeOut", new AnimationCurve(new Keyframe(0, 0), new Keyframe(3, 1))).Set("_countdownFadeOut", fade);
            var outro = Go<WaveOutro>("WaveOutro", rig);
            var ot = outro.transform;
            outro.Set("_waveText", T("WaveOutroText", ot)).Set("_additionalRenderer", Rs("WaveOutroBox", ot)).Set("_additionalText", Ts("WaveOutroCompleted", ot))
                .Set("_defusedRenderer", Rs("DefusedBox", ot)).Set("_defusedText", Ts("AllBombsDefused", ot));
            w.WaveTimers();
            var warning = Go<WaveTimeLeftWarningPopup>("WaveTimeWarning", rig);
            var w30 = Go("Warning30s", warning.transform).transform;
            var w10 = Go("Warning10s", warning.transform).transform;
            warning.Set("_30s", w30).Set("_10s", w10).Set("_30sTexts", Ts("Warning30sText", w30)).Set("_10sTexts", Ts("Warning10sText", w10)).Set("_curve", fade)
                .Set("_30sBox", Rs("Warning30sBox", w30)[0]).Set("_10sBox", Rs("Warning10sBox", w10)[0]).Set("_30sSound", Clip("Warning30s")).Set("_10sSound", Clip("Warning10s"));
            var bombsLeft = Go<BombsLeftPopup>("BombsLeftPopup", rig);
            bombsLeft.Set("_timeMesh", T("BombsLeftCount", bombsLeft.transform)).Set("_additionalTexts", Ts("BombsLeftText", bombsLeft.transform)).Set("_curve", fade)
                .Set("_textBoxRenderer", Rs("BombsLeftBox", bombsLeft.transform)[0]);
            var hudCanvas = Go<Canvas>("HudCanvas", w.Hud).transform;
            Go<ShowWaveNumber>("WaveNumber", hudCanvas);
            Go<Text>("Score", hudCanvas).gameObject.AddComponent<ScoreTimeDisplay>();
            var boss = Go<WalkingBombHealthbar>("WalkingBombHealthbar", w.Hud);
            boss.Set("_bar", MeshBar("Bar", boss.transform));

            // Menu screens, each a MenuScreen with its content under a CanvasGroup.
            var (perks, pc) = w.Panel<PerkSelectScreen>("PerkSelectScreen");
            var perkTutorial = Go("PerkTutorial", pc);
            var buttons = Go<LayoutElement>("PerkButtons", pc);
            var selected = Go("SelectedPerks", pc).transform;
            var gotIt = Btn("PerkTutorialContinueButton", perkTutorial.transform, null, "Got it");
            var press = perkTutorial.AddComponent<ControllerButtonPressEvent>(); // a controller click also closes the perk tutorial
            var onPress = new UnityEngine.Events.UnityEvent();
            // Invoking the button's onClick runs the same listeners as a real click, so a
            // controller press closes the tutorial the same way.
            onPress.AddListener(() => gotIt.onClick.Invoke());
            press.Set("_onPress", onPress);
            perks.Set("_perkTutorialParent", perkTutorial).Set("_tutoriaslContinueButton", gotIt)
                .Set("_perkButtonsLayoutElement", buttons).Set("_pickAPerkLayoutElement", Go<LayoutElement>("PickAPerk", pc))
                .Set("_allPerksChosenLayoutElement", Go<LayoutElement>("AllPerksChosen", pc))
                .Set("_perkUIButtons", Enumerable.Range(1, 3).Select(i => Perk("PerkButton" + i, buttons.transform)).ToList())
                .Set("_selectedPerkUIButtons", Enumerable.Range(1, 6).Select(i => Perk("SelectedPerk" + i, selected)).ToList());

            var (end, ec) = w.Panel<WaveEndScreen>("WaveEndScreen");
            // Each tally field is set under the row name, and its Text object is that name plus
            // "Text", e.g. TotalScoreText.
            var tally = New(end, "_defuse");
            foreach (var row in new[] { "BombsDefused", "BossPoints", "DefusalBonus", "StabilityLeft", "TotalScore", "WaveTime" }) tally.Set(row, Go<Text>(row + "Text", ec));
            var endPerks = Go("YourPerks", ec).transform;
            // Boss waves hide the wave time row, and normal waves hide the boss points row.
            end.Set("_bossDefetedObject", Go("BossDefeated", ec)).Set("_bombsDefusedObject", Go("BombsDefusedRow", ec))
                .Set("_disableInBossWave", new[] { Go("WaveTimeRow", ec) }).Set("_disableInNormalWave", new[] { Go("BossPointsRow", ec) })
                .Set("_nextScreenButton", Btn("WaveEndNextButton", ec, null, "Next")).Set("_perkUnlocked", Go("PerkUnlocked", ec)).Set("_goodCommanderVoices", Clips("CommanderGood", 2))
                .Set("_selectedPerksParent", endPerks.gameObject).Set("_selectedPerkUIButtons", Enumerable.Range(1, 6).Select(i => Perk("EndPerk" + i, endPerks)).ToArray())
                .Set("_yourPerksText", Go("YourPerksText", endPerks)).Set("_perksMaxedOutText", new[] { Go("PerksMaxedOut", endPerks) })
                .Set("_newHighscore", Go("NewHighscore", ec)).Set("_newTop10Score", Go("NewTop10Score", ec)).Set("_upgradeUnlockedSound", Clip("UpgradeUnlocked"))
                .Set("_bombCountSuccessColor", new Color(0, 1, 0)).Set("_bombCountFailColor", Color.red);

            w.PauseMenu("Continue", "Back to menu");

            var (over, oc) = w.Panel<GameOverScreen>("GameOverScreen");
            // One row per table place, so the screen always shows HighscoreManager.MaxEntries (10)
            // rows.
            var entries = Enumerable.Range(1, HighscoreManager.MaxEntries).Select(i =>
            {
                var e = Go<HighscoreEntryUI>("HighscoreEntry" + i, oc);
                e.Initials = Go<Text>("Initials", e.transform);
                e.Score = Go<Text>("Score", e.transform);
                e.Wave = Go<Text>("Wave", e.transform);
                return e;
            }).ToArray();
            over.Set("_scoreText", Go<Text>("GameOverScore", oc)).Set("_entries", entries);
            Go<Text>("PlanetSizeLeft", oc).gameObject.AddComponent<ShowPlanetSizeLeft>();
            Go<Text>("PlanetStabilityLeft", oc).gameObject.AddComponent<ShowPlanetStabilityLeft>();
            foreach (var (name, scene, label) in new[] { ("GameOverMenuButton", LoadScene.SceneType.Menu, "Menu"), ("GameOverRestartButton", LoadScene.SceneType.Ingame, "Play again") })
            {
                var button = Btn(name, oc, null, label);
                // Set returns the LoadScene itself, so its Load becomes the click handler.
                button.onClick.AddListener(button.gameObject.AddComponent<LoadScene>().Set("_sceneType", scene).Load);
            }

            var (enter, nc) = w.Panel<HighscoreEnterName>("HighscoreEnterName");
            enter.Set("_initialsText", Go<Text>("EnteredInitials", nc)).Set("_scoreText", Go<Text>("EnterNameScore", nc));
            // One button per letter, LetterA to LetterZ; the input looks for these names.
            for (char c = 'A'; c <= 'Z'; c++) Btn("Letter" + c, nc, null, c.ToString()).gameObject.AddComponent<HighscoreLetterButton>();
        }

        // The animation object of a special destructible event: its entry clip calls the events' methods on it.
        static void Event(int index, params (float time, string method, object arg)[] events)
        {
            var animator = Go<Animator>("SpecialEvent" + index);
            // The clip ends at the latest event time.
            animator.EntryClip = new AnimatorClip { Length = events.Max(e => e.time), Events = events.ToList() };
            // No bomb spawn positions are given. Only event 0 also gets the hidden FirstBomb and a
            // FirstWaveAnimEvent holding it.
            animator.gameObject.AddComponent<SpecialDestructibleAnimationEvents>().Set("_index", index).Set("_bombSpawnPositions", new Transform[0]);
            if (index > 0) return;
            var bomb = Go("FirstBomb", animator.transform);
            bomb.SetActive(false);
            animator.gameObject.AddComponent<FirstWaveAnimEvent>().Set("_firstBomb", bomb);
        }

        // A commander ship on a circular path around the planet, its index in CommanderShip.Mapping.
        static void Ship(int index)
        {
            var path = Go<BezierPath>("CommanderPath" + index);
            var rotation = path.gameObject.AddComponent<RotationKeyframeList>();
            // k is the usual cubic Bezier handle factor for a quarter circle. With r = 200 the
            // handles are about 110.5 long, so the four nodes form a near-circle of radius 200 at
            // height 40.
            const float r = 200, k = r * 0.5523f;
            for (int i = 0; i < 4; i++)
            {
                // Adding the index in radians turns ship 1's circle one radian (about 57°) against
                // ship 0's.
                float a = i * Mathf.PI / 2 + index;
                // The tangent is perpendicular to the radius and points the way the angle grows.
                var tangent = new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a)) * k;
                path.InsertNode(i, new Vector3(Mathf.Cos(a) * r, 40, Mathf.Sin(a) * r), tangent, -tangent, false, Space.World);
            }
            // The four inserted nodes sit at 0-3, and any nodes the path held are pushed to 4 and
            // up. Two removals there leave just the four when the path started with two.
            path.RemoveNode(4);
            path.RemoveNode(4);
            // Circular closes the loop from node 3 back to node 0.
            path.circular = true;
            var mover = Go<MoveAlongPathWithSpeed>("CommanderShip" + index);
            var t = mover.transform;
            var voice = Go<AudioSource>("CommanderVoice", t);
            // Off, so the voice does not play as soon as the object wakes.
            voice.playOnAwake = false;
            mover.gameObject.AddComponent<CommanderShip>().Set("_index", index)
                .Set("_bombSpawnPositions", Enumerable.Range(1, 4).Select(i => Go("BombSpawnPosition" + i, t).transform).ToList())
                .Set("_commanderImage", Go("CommanderImage", t)).Set("_bombShootSound", Clip("BombShoot")).Set("_commanderVoices", Clips("CommanderVoice", 3))
                .Set("_visManager", Go<VisManager>("VisManager", t)).Set("_commanderAudioSource", voice);
            mover.path = path;
            mover.AddMovingObject(rotation, t);
        }

        static MeshRenderer Hint(string name, string text, Transform parent)
        {
            var t = Go<TextMesh>(name, parent);
            t.text = text;
            return Rend(t.gameObject).renderer;
        }

        static PerkButton Perk(string name, Transform parent)
        {
            var button = Btn(name, parent);
            var frame = Go("SelectedFrame", button.transform);
            // The frame starts hidden. It is among the objects turned on when the perk is
            // selected.
            frame.SetActive(false);
            return button.gameObject.AddComponent<PerkButton>().Set("_perkMeshFilter", Rend(Go("PerkMesh", button.transform)).filter)
                .Set("_perkDescription", Go<Text>("Description", Go("DescriptionPanel", button.transform).transform)).Set("_selectedPerkActivateObjects", new[] { frame })
                .Set("_additionalDescriptionParent", Go("AdditionalDescription", button.transform).transform).Set("_perkNameText", new[] { Go<Text>("PerkName", button.transform) })
                .Set("_hoverStart", Clip("PerkHoverStart")).Set("_hoverLoop", Clip("PerkHoverLoop", 2)).Set("_hoverEnd", Clip("PerkHoverEnd")).Set("_selected", Clip("PerkSelected"));
        }
    }
}
