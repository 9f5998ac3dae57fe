using System;
using System.Collections;
using THUtils;
using UnityEngine;

/// <summary>
/// The game scene's intro: it waits for the level generation, holds for the intro time and then
/// hands over to the first wave.
/// </summary>
public class IntroManager : Singleton<IntroManager>
{
    [SerializeField] private float _introDuration = 2f;

    public event Action OnIntroFinished;

    public bool IntroDone { get; private set; }

    private void Start()
    {
        StartCoroutine(DoIntro());
    }

    private IEnumerator DoIntro()
    {
        // Start runs after every Awake of the scene, so the level generation has begun.
        while (LevelGenerationSetup.Generating)
        {
            yield return null;
        }
        yield return new WaitForSeconds(_introDuration);

        IntroDone = true;
        var handler = OnIntroFinished;
        if (handler != null) handler();
    }
}
