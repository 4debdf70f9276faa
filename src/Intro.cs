/*
 * Runs the opening sequence. It loads the intro video, plays its first second and pauses, then
 * chains Invoke calls through blue text, a shrinking logo with music and a scrolling yellow crawl,
 * before resuming the video and loading the hangar when it ends. The first tap shows a skip prompt
 * for five seconds. A tap while the prompt shows skips the crawl to the video, or the video to the
 * hangar. showedText marks that the video phase has begun, and the timed steps check it so a skip
 * stops them.
 */
using UnityEngine;
using UnityEngine.UI;

using BezierSolution;

using UnityEngine.SceneManagement;

using TMPro;

public class Intro : MonoBehaviour
{
	public MediaPlayerCtrl mediaPlayer;

	public Text introTextBlue;
	public Transform introTextYellow;

	private bool isFading = false;

	TextMeshPro yellowText;

	public Image logo;
	public Text skipText;

	private bool isScalingLogo;
	private bool scrollingText;
	private bool skipVisible;

	private float speedYellowText = 2f;
	private float speedLogo = 0.35f;

	public float end = 300f;
	public float fadeStart = 500f;

	public TextMeshPro TMPTitle;
	public TextMeshPro TMPText;

	public TextMeshProFont uniCodeFont;

	void Start ()
	{
		mediaPlayer.OnEnd += movieComplete;
		mediaPlayer.OnReady += movieReady;

		// A player whose droid is already assembled gets the video without the hangar.
		string url = (GameStateManager.instance.isDroidAssembled()) ? "Intro_noHangar.mp4" : "Intro.mp4";
		mediaPlayer.m_strFileName = url;
		mediaPlayer.Load(url);
		mediaPlayer.Play ();

		yellowText = introTextYellow.GetComponent<TextMeshPro>();
		// A zero duration hides the blue text, the logo and the skip prompt at once.
		introTextBlue.CrossFadeAlpha (0, 0, true);
		logo.CrossFadeAlpha (0, 0, true);

		// The screen stays awake while the video and crawl run without input.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		skipText.CrossFadeAlpha (0, 0, true);

		// Timeline: the blue text fades in at 1 s and out at 6 s, the logo appears at 9 s, the
		// crawl starts and the logo fades at 17 s, and the video resumes at 40 s.
		Invoke("showBlue",1);

		SoundManager.instance.fadeIn(SoundEvent.AMBIENT_SPACE);

		setupIntroFont();

		AnalyticsManager.Init();
	}

	private void setupIntroFont(){
		string[] uniCodeCharsets = {"zh-cn","ru","ja","ko"};

		// Chinese, Russian, Japanese and Korean switch both texts to uniCodeFont. Hungarian
		// switches only the title and shrinks it to size 15.
		if(System.Array.IndexOf(uniCodeCharsets,LocalizationManager.Instance.getCurrentLanguage()) > -1){
			TMPTitle.font = uniCodeFont;
			TMPText.font = uniCodeFont;
		}

		if(LocalizationManager.Instance.getCurrentLanguage().Equals("hu")){
			TMPTitle.font = uniCodeFont;
			TMPTitle.fontSize = 15;
		}
	}

	void movieReady()
	{
		mediaPlayer.Play();
		// The video shows its first second and then holds until startVideo plays it on.
		Invoke ("stopMovie", 1);
	}

	private void stopMovie()
	{
		mediaPlayer.Pause ();
	}

	private void showBlue()
	{
		if (showedText)
			return;

		introTextBlue.CrossFadeAlpha (1, 1, true);

		Invoke("hideBlue",5);
	}

	private void hideBlue()
	{
		introTextBlue.CrossFadeAlpha (0, 1, true);

		Invoke("showLogo",3);
	}

	private void showLogo()
	{
		if (showedText)
			return;

		isScalingLogo = true;
		logo.CrossFadeAlpha (1, 1, true);
		logo.rectTransform.localScale = 2.7f*Vector3.one;

		SoundManager.instance.playSound(SoundEvent.INTRO_MUSIC);
		SoundManager.instance.fadeOut(SoundEvent.AMBIENT_SPACE);

		Invoke("startYellowText",8);
		Invoke("hideLogo",8);
		Invoke ("startVideo", 31);
	}

	private void hideLogo()
	{
		logo.CrossFadeAlpha (0, 1, true);
	}

	private void startYellowText()
	{
		scrollingText = true;
	}

	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			Debug.Log("Quit application");
			Application.Quit();
			return;
		}

		if(Input.GetMouseButtonUp(0))
		{
			clickScene ();
		}

		if (isScalingLogo) {
			// Lerp with deltaTime*0.35 closes about 0.58% of the gap per frame at 60 fps. A scale
			// of 2.7 is near 1.9 after one second and keeps shrinking toward 0.01.
			logo.rectTransform.localScale = Vector3.Lerp (logo.rectTransform.localScale, Vector3.one * 0.01f, (Time.deltaTime * speedLogo));
		}

		if (scrollingText) {
			introTextYellow.localPosition = new Vector3 (0, Mathf.MoveTowards (introTextYellow.localPosition.y, end, (Time.deltaTime * speedYellowText)), 0);
		}

		if(!isFading){
			// Once the crawl passes fadeStart, the flag stays set and the alpha drops by 0.2 per
			// second, so full opacity is gone in 5 seconds.
			if (introTextYellow.localPosition.y > fadeStart) {
				isFading = true;
			}
		}

		if (isFading) { 
			yellowText.color = new Color(yellowText.color.r,yellowText.color.g,yellowText.color.b,Mathf.MoveTowards (yellowText.color.a, 0, Time.deltaTime*.2f));
		}
	}

	private void movieComplete()
	{
		toHangar ();
	}

	public bool showedText = false ;

	private void startVideo()
	{
		if (showedText)
			return;

		logo.gameObject.SetActive (false);
		introTextBlue.gameObject.SetActive (false);
		yellowText.gameObject.SetActive (false);
		showedText = true;
		
		hideSkip ();
		mediaPlayer.Play ();
	}

	public void clickScene() {
		if (skipVisible) {
			if (showedText) {
				toHangar ();

				AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_INTRO_SKIP);
			} else {
				SoundManager.instance.fadeOut(SoundEvent.INTRO_MUSIC);
				AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_CRAWL_SKIP);
				startVideo ();
			}
		} else {
			skipText.CrossFadeAlpha (1, 0.35f, true);
			// Cancelling first drops any hide still pending from an earlier prompt, so each new
			// prompt stays for the full 5 seconds.
			CancelInvoke ("hideSkip");
			Invoke ("hideSkip", 5f);
			skipVisible = true;
		}
	}

	private void hideSkip()
	{
		skipText.CrossFadeAlpha (0,0.35f,true);
		skipVisible = false;
	}

	private void toHangar()
	{
		mediaPlayer.Pause();
		hideSkip();
		SoundManager.instance.fadeOut(SoundEvent.INTRO_MUSIC);

		GameStateManager.instance.loadSceneDelayed(Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}
}
