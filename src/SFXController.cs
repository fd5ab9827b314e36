/*
 * Maps game actions to sound-effect clips and passes each one to PlaySound or PlayRandomSound,
 * inherited from AudioController, with fixed arguments per action.
 */
using UnityEngine;

public class SFXController : AudioController
{
	public AudioClip[] coinsCheap;
	public AudioClip[] coinsAverage;
	public AudioClip[] coinsExpensive;
	public AudioClip[] newspaper;
	public AudioClip clockAdvanceTime;
	public AudioClip pickUpMarketItem;
	public AudioClip dropMarketItem;
	public AudioClip uiClickSFX;
    public AudioClip uiCommitSFX;
    public AudioClip clickCitySFX;
    public AudioClip openCaseSFX;
    public AudioClip closeCaseSFX;

	AudioSource advanceTimeSource;

	/// <summary>
	/// The price in pence picks the tier: below 200 is cheap, below 10000 is average, and anything
	/// else is expensive. For example, 150 is cheap, 5000 is average and 10000 is expensive.
	/// </summary>
	public void PlayCoin (GameData.MoneyValue price)
	{
		if (price.pence < 200) 
		{
			PlayRandomSound(coinsCheap, false, 1f);
		}
		else if (price.pence < 10000)
		{
			PlayRandomSound(coinsAverage, false, 1f);
		}
		else
		{
			PlayRandomSound(coinsExpensive, false, 1f);
		}
	}

	public void PlayNewspaper ()
	{	
		PlayRandomSound(newspaper, false, 1f);
	}

	public void PlayClockAdvanceTime ()
	{
		// Keeps the AudioSource returned by PlaySound and skips a new advance-time sound while
		// that source is still playing.
		if (advanceTimeSource != null && advanceTimeSource.isPlaying)
		{
			return;
		}
	
		advanceTimeSource = PlaySound(clockAdvanceTime, false, 0.25f);
	}

	public void PlayPickUpItem ()
	{
		PlaySound(pickUpMarketItem, false, 0.6f);
	}

	public void PlayDropItem ()
	{
		PlaySound (dropMarketItem, false, 0.8f);
	}

	public void PlayUIClickSFX ()
	{
		PlaySound(uiClickSFX, false, 1f);
	}

    public void PlayUICommitSFX()
    {
        PlaySound(uiCommitSFX, false, 1f);
    }

    public void PlayClickCitySFX()
    {
        PlaySound(uiClickSFX, false, 1f);
    }

    public void PlayOpenCaseSFX()
    {
        PlaySound(openCaseSFX, false, 1f);
    }

    public void PlayCloseCaseSFX()
    {
        PlaySound(closeCaseSFX, false, 1f);
    }
}
