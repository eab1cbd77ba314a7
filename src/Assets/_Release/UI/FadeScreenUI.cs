/*
 * Covers the screen with a tinted image whose alpha is tweened by iTween under the name
 * screenFade. Fade starts a fade, FadeTask waits for one inside a coroutine, and Flash chains a
 * quick white fade out and back in.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class FadeScreenUI : GNUIGameWindow
{	
	public enum FADE_TYPE {
		IN		= 0,
		OUT		= 1,
	}
	public enum FADE_COLOR {
		WHITE	= 0,
		BLACK	= 1,
	}

	public Image fimage;
	int fadeCount;

    public override void Init()
    {
        base.Init();

        fimage.gameObject.SetActive(false);
    }

    void OnDestroy()
	{	
		iTween.StopByName("screenFade");
	}

	private void SetAlpha(float alpha)
	{
		Color c = fimage.color;
		c.a = alpha;
		fimage.color = c;
	}
	
	public void Fade(FADE_TYPE ftype, float ftime = 0.5f, System.Action onFinish = null, FADE_COLOR fcolor = FADE_COLOR.BLACK)
	{	
		fimage.gameObject.SetActive(true);
		fimage.color = (fcolor == FADE_COLOR.BLACK) ? Color.black : Color.white;
		// Only one screenFade tween runs at a time, so a new fade cancels the previous one before
		// its callback.
		iTween.StopByName("screenFade");
		// FadeTask compares this counter to notice that a newer fade replaced its own.
		fadeCount++;
		System.Action callback = () => {
			if(ftype == FADE_TYPE.IN)
				fimage.gameObject.SetActive(false);
			if(onFinish != null)
				onFinish();
		};
		float from = (ftype == FADE_TYPE.IN) ? 1.0f : 0.0f;
		float to = (ftype == FADE_TYPE.OUT) ? 1.0f : 0.0f;
		SetAlpha(from);
		iTween.ValueTo(this.gameObject, from, to, (newAlpha)=>{SetAlpha(newAlpha);}, ftime, callback, "screenFade", 0.0f);
	}	

	public IEnumerator FadeTask(FADE_TYPE ftype, float ftime = 0.5f, FADE_COLOR fcolor = FADE_COLOR.BLACK)
	{
		bool fading = true;
		Fade(ftype, ftime, () => {fading = false;}, fcolor);
		int fade = fadeCount;
		// a later fade stops this one's tween before its callback
		while (fading && fade == fadeCount)
			yield return null;
	}

	public void Flash(System.Action onFinish = null)
	{
		// Out over 0.15 s, then in over 0.2 s, both in white; onFinish runs after the second fade.
		Fade(FADE_TYPE.OUT, 0.15f, () => {Fade(FADE_TYPE.IN, 0.2f, () => {if (onFinish != null) onFinish();}, FADE_COLOR.WHITE);}, FADE_COLOR.WHITE);
	}
}
