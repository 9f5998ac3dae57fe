/*
 * Shows a countdown that follows the player. StartCountdown sets the duration and reveals the
 * graphics. Each frame, Update decrements the remaining time, recolors the text along the
 * gradient, prints the rounded-up seconds and copies the player's pose. Hide runs once time
 * reaches zero or when called directly.
 */
using THUtils;
using UnityEngine;

public class TutorialCountdownDisplay : Singleton<TutorialCountdownDisplay>
{
    [SerializeField] private GameObject _graphicsObject;
    [SerializeField] private TextMesh _textMesh;
    [SerializeField] private TextMesh _shadowTextMesh;

    [SerializeField] private Gradient _gradient = new Gradient();

    private bool _visible;
    private float _duration = 10;
    private float _timeLeft;

    protected override void Awake()
    {
        base.Awake();
        _graphicsObject.SetActive(false);
    }

    private void Update()
    {
        if (_visible)
        {
            _timeLeft -= Time.deltaTime;
            if (_timeLeft <= 0)
            {
                Hide();
            }
            else
            {
                // Gradient position runs from 0 to 1 as time elapses; with duration 10 and 2.5 s
                // left it samples 0.75, and the text reads 3.
                _textMesh.color = _gradient.Evaluate(1 - (_timeLeft / _duration));
                _textMesh.text = Mathf.CeilToInt(_timeLeft).ToString();
                _shadowTextMesh.text = Mathf.CeilToInt(_timeLeft).ToString();
                
                transform.position = Singleton<PhysicsPlayer>.Instance.transform.position;
                transform.rotation = Singleton<PhysicsPlayer>.Instance.transform.rotation;
            }
        }
    }

    public void StartCountdown(float duration)
    {
        _visible = true;
        _duration = duration;
        _timeLeft = duration;
        _textMesh.text = Mathf.CeilToInt(_timeLeft).ToString();
        _graphicsObject.SetActive(true);
    }

    public void Hide()
    {
        _visible = false;
        _graphicsObject.SetActive(false);
    }
}
