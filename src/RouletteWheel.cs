/*
 * Spins a prize wheel in two phases. Initialize sorts the prizes by wheelIndex and gives each
 * inspector segment a prize, an image and an angle range. StartPlay spins at constant speed until
 * Stop records the target segment. The wheel then slows onto a random angle inside that segment
 * and raises onStop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RouletteWheel : MonoBehaviour
{
	[Serializable]
	private class PrizeIndexArea
	{
		public OprRoulettePrize prize;

		public float minAngle;

		public float maxAngle;

		public UI2DSprite sprite;
	}

	[SerializeField]
	private RouletteWheel.PrizeIndexArea[] item;

	[SerializeField]
	private float minimumSpeed;

	[SerializeField]
	private int loopFinishNum = 10;

	[SerializeField]
	private int sePlayPercent = 2;

	[SerializeField]
	private float loopSpeed = 1f;

	[SerializeField]
	private string rotationSE = "se_common_scroll";

	private const float toleranceAngle = 1f;

	private const float toleranceAreaAngle = 3f;

	private const int MaxRot = 360;

	private int indexNumber;

	private int divisionAngle;

	private int distancePercent;

	private bool isSePlay;

	private bool isSuccess;

	private float moveRotationZ;

	private OprRoulettePrize[] prizes;

	public Action onStop;

	public void Initialize(OprRoulettePrize[] prizes)
	{
		this.prizes = prizes;
		Array.Sort<OprRoulettePrize>(this.prizes, (OprRoulettePrize a, OprRoulettePrize b) => a.wheelIndex - b.wheelIndex);
		// Integer division: with 8 segments each spans 45 degrees. Segment 0 gets min -22, wrapped
		// to 338, and max 23, and segment 1 spans 23 to 68. prizes needs at least as many entries
		// as item.
		this.divisionAngle = MaxRot / this.item.Length;
		for (int i = 0; i < this.item.Length; i++)
		{
			RouletteWheel.PrizeIndexArea prizeArea = this.item[i];
			OprRoulettePrize prize = prizes[i];
			prizeArea.prize = prize;
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(prize.MstShop.imagePath, delegate(Sprite sprite)
			{
				prizeArea.sprite.sprite2D = sprite;
			});
			prizeArea.minAngle = (float)(this.divisionAngle * i - this.divisionAngle / 2);
			if (prizeArea.minAngle < 0f)
			{
				prizeArea.minAngle = MaxRot + prizeArea.minAngle;
			}
			prizeArea.maxAngle = (float)(this.divisionAngle * (i + 1) - this.divisionAngle / 2);
		}
	}

	public void StartPlay()
	{
		this.isSuccess = false;
		base.StartCoroutine("RoulettePlay");
	}

	public void Stop(int index)
	{
		this.isSuccess = true;
		this.indexNumber = Array.FindIndex<RouletteWheel.PrizeIndexArea>(this.item, (RouletteWheel.PrizeIndexArea i) => i.prize.wheelIndex == index);
	}

	private IEnumerator RoulettePlay()
	{
		while (!this.isSuccess)
		{
			// At loopSpeed 1 this turns 360 degrees per second, whatever the frame rate.
			float endlessLoopZ = MaxRot / this.loopSpeed * Time.deltaTime;
			base.transform.eulerAngles = new Vector3(0f, 0f, -this.moveRotationZ);
			this.moveRotationZ += endlessLoopZ;
			this.SEPlay();
			yield return null;
		}
		float minAngle = this.item[this.indexNumber].minAngle;
		float maxAngle = this.item[this.indexNumber].maxAngle;
		// A segment whose min is above its max wraps through 0, and one of its two sides is picked
		// at even odds. The range is pulled 3 degrees in from the segment borders so the landing
		// angle stays off them.
		if (this.item[this.indexNumber].minAngle > this.item[this.indexNumber].maxAngle)
		{
			if (UnityEngine.Random.Range(0, 100) < 50)
			{
				minAngle = this.item[this.indexNumber].minAngle + toleranceAreaAngle;
				maxAngle = MaxRot - toleranceAreaAngle;
			}
			else
			{
				minAngle = 0f;
				maxAngle = this.item[this.indexNumber].maxAngle - toleranceAreaAngle;
			}
		}
		else
		{
			minAngle = this.item[this.indexNumber].minAngle + toleranceAreaAngle;
			maxAngle = this.item[this.indexNumber].maxAngle - toleranceAreaAngle;
		}
		float amplitude = UnityEngine.Random.Range(minAngle, maxAngle);
		// With loopFinishNum 10 and amplitude 30, the target is 3630: ten full turns past the
		// chosen angle.
		float targetZ = (float)(this.loopFinishNum * MaxRot) + amplitude;
		this.moveRotationZ = base.transform.eulerAngles.z;

		while (!this.RotationPointCheck(targetZ))
		{
			// The step is the remaining distance over loopSpeed, scaled by frame time, so the
			// wheel slows near the target. minimumSpeed keeps it from stalling.
			float num = (targetZ - this.moveRotationZ) / this.loopSpeed * Time.deltaTime;
			if (num < this.minimumSpeed)
			{
				num = this.minimumSpeed;
			}
			base.transform.eulerAngles = new Vector3(0f, 0f, -this.moveRotationZ);
			this.moveRotationZ += num;
			this.SEPlay(targetZ);
			yield return null;
		}
		this.OnStop();
	}

	private void OnStop()
	{
		if (this.onStop != null)
		{
			this.onStop();
		}
	}

	private bool RotationPointCheck(float targetZ)
	{
		// Points that differ only in z are their z difference apart, so this holds within 1 degree
		// of the target.
		float num = Vector3.Distance(new Vector3(0f, 0f, targetZ), new Vector3(0f, 0f, this.moveRotationZ));
		return -toleranceAngle < num && num < toleranceAngle;
	}

	private void SEPlay(float targetZ)
	{
		// Progress is taken as a whole percent of the target. With sePlayPercent 2, a tick plays
		// at each new even percent.
		int num = (int)(this.moveRotationZ / targetZ * 100f);
		if (this.distancePercent != num && num % this.sePlayPercent == 0)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(this.rotationSE, 0);
			this.distancePercent = num;
		}
	}

	private void SEPlay()
	{
		// isSePlay allows one tick on entering the 0 to 90 degree quarter and resets past 90,
		// which gives one tick per turn.
		if (base.transform.eulerAngles.z >= 0f && base.transform.eulerAngles.z <= 90f && !this.isSePlay)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(this.rotationSE, 0);
			this.isSePlay = true;
		}
		else if (base.transform.eulerAngles.z > 90f && base.transform.eulerAngles.z < MaxRot)
		{
			this.isSePlay = false;
		}
	}
}
