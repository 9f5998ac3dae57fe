/*
 * Formats the wave time every 0.05 seconds, the same way WaveTimeLeftBombDisplay does. It picks
 * the tutorial bomb time by TutorialManager.LevelIsTutorial rather than by a missing WaveManager.
 * Its own renderer is hidden, and WaveTimeLeftMeshCopy assigns Mesh to other MeshFilters, so the
 * time is drawn through those copies.
 */
using System.Collections;
using System.Text;
using TextFx;
using UnityEngine;

public class WaveTimeTextMesh : MiveRix.Singleton<WaveTimeTextMesh>
{
    [SerializeField] private TextFxNative[] _texts = null;
	private TextFxNative _textFxNative;
	[SerializeField] private Color _standardColor = Color.grey;
	[SerializeField] private Color _dangerColor = Color.red;

	private StringBuilder _sb = new StringBuilder(8);

	void OnEnable ()
	{
		for (int i = 0; i < _texts.Length; i++)
		{
			_texts[i].AnimationManager.m_master_animations = null;
		}
		_textFxNative = GetComponent<TextFxNative>();
        StartCoroutine(UpdateTexts());
	    GetComponent<MeshRenderer>().enabled = false;
	}

    public Mesh Mesh
    {
        get
        {
            return _textFxNative.MMesh;
        }
    }

	private IEnumerator UpdateTexts()
	{
        yield return null;
		while (true)
		{
		    _sb.Length = 0;
		    float waveTimeLeft;
		    Color textColour;
            if (TutorialManager.LevelIsTutorial)
            {
                waveTimeLeft = BombDefusalTutorialWaypoint.BombTimeLeft;
                textColour = _standardColor;
            }
            else
            {
                waveTimeLeft = WaveManager.Instance.WaveTimeLeft;
                // The danger colour applies at 5 seconds or less, close to where
                // WaveTimeLeftMeshCopy starts its pulse below 5.
                textColour = waveTimeLeft > 5f ? _standardColor : _dangerColor;
            }

			int minutes = (int)(waveTimeLeft / 60);
			if (minutes > 0)
			{
				_sb.Append(minutes);
				_sb.Append(":");
			}
			int seconds = (int)(waveTimeLeft % 60);
			if (seconds < 10)
				_sb.Append("0");
			_sb.Append(seconds);
			_sb.Append(":");
			// The fraction of a second is truncated to hundredths: 8.25 gives 25, and 2.0625 gives
			// 6, padded to "06".
			int hundredths = (int)(waveTimeLeft % 1 * 100);
			if (hundredths < 10)
				_sb.Append("0");
			_sb.Append(hundredths);

			for (int i = 0; i < _texts.Length; i++)
			{
                TextFxNative txt = _texts[i];
				txt.m_textColour = textColour;
				txt.Text = _sb.ToString();
				txt.AnimationManager.m_master_animations = null;
			}
            yield return new WaitForSeconds(0.05f);
		}
	}
}
