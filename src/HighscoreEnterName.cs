using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for the initials of a new top ten score, one letter button at a time; the score is stored
/// with its wave once the initials are complete, and the game over screen follows.
/// </summary>
public class HighscoreEnterName : MenuScreen<HighscoreEnterName>
{
    [SerializeField] private Text _initialsText;
    [SerializeField] private Text _scoreText;
    [SerializeField] private int _letterCount = 3;

    private string _initials = string.Empty;

    public override bool NeedsPointer => true;

    protected override void OnShow()
    {
        _initials = string.Empty;
        _initialsText.text = string.Empty;
        _scoreText.text = WaveManager.Instance.TotalScoreTime.ToString("N3");
    }

    public void EnterLetter(string letter)
    {
        if (_initials.Length >= _letterCount) return;

        _initials += letter;
        _initialsText.text = _initials;
        if (_initials.Length < _letterCount) return;

        HighscoreManager.AddHighscore(_initials, WaveManager.Instance.TotalScoreTime, WaveManager.Instance.CurrentWave + 1);
        Hide();
        GameOverScreen.Instance.Show();
    }
}
