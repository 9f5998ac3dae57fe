using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the final score and the highscore table. Its buttons carry LoadScene components that go
/// back to the menu or start a new game.
/// </summary>
public class GameOverScreen : MenuScreen<GameOverScreen>
{
    [SerializeField] private Text _scoreText;
    [SerializeField] private HighscoreEntryUI[] _entries;

    public override bool NeedsPointer => true;

    protected override void OnShow()
    {
        _scoreText.text = WaveManager.Instance.TotalScoreTime.ToString("N3");

        var highscores = HighscoreManager.Entries;
        for (int i = 0; i < _entries.Length; i++)
        {
            bool used = i < highscores.Count;
            _entries[i].gameObject.SetActive(used);
            if (!used) continue;

            _entries[i].Initials.text = highscores[i].Initials;
            _entries[i].Score.text = highscores[i].Score.ToString("N3");
            _entries[i].Wave.text = highscores[i].Wave.ToString();
        }
    }
}
