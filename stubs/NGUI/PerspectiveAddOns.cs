// Stand-ins for the project's pseudo-3D add-ons: Perspective2dSettings (projects a 0..1 lane
// position onto lanes that narrow towards a vanishing point) and Perspective2dParticle (fever
// particles rendered into a UIBatchPolySprite). The positions are computed; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class Perspective2dSettings : MonoBehaviour
{
	public const int LANE_COUNT = 13;

	/// <summary>The top (far end) of the lanes.</summary>
	public Vector2 TopPos = new Vector2(0f, 240f);
	public float TopWidth = 160f;
	public float BottomY = -240f;
	public float BottomWidth = 1000f;
	/// <summary>Above 1 notes move slowly far away and fast near the judge line.</summary>
	public float Acceleration = 2f;

	public float ToAcceleration(float pos01)
	{
		if (pos01 <= 0f) return 0f;
		return Mathf.Pow(pos01, Acceleration);
	}

	/// <summary>Centre of lane channelId at accelerated position accel01 (0 top, 1 judge line).</summary>
	public Vector2 SampleTopToBottomCen(int channelId, float accel01)
	{
		return Sample((channelId + 0.5f) / LANE_COUNT, accel01);
	}

	/// <summary>Left (index 0) or right (index 1) edge of the lanes at accel.</summary>
	public Vector2 SampleTopToBottom(int index, float accel)
	{
		return Sample(index == 0 ? 0f : 1f, accel);
	}

	private Vector2 Sample(float across01, float accel)
	{
		float topX = TopPos.x + (across01 - 0.5f) * TopWidth;
		float bottomX = (across01 - 0.5f) * BottomWidth;
		return new Vector2(topX + (bottomX - topX) * accel, TopPos.y + (BottomY - TopPos.y) * accel);
	}
}

public class Perspective2dParticle : MonoBehaviour
{
	private class Particle
	{
		public float start;
		public Vector2 from;
		public Vector2 velocity;
	}

	public UIBatchPolySprite PolySprite;
	public int MaxCount = 32;
	public float LifeTime = 1f;
	public float Size = 8f;

	private readonly List<Particle> mParticles = new List<Particle>();
	private float mTime;
	private float mForceAlpha = 1f;

	public float ForceAlpha
	{
		set { mForceAlpha = value; }
	}

	public void Clear()
	{
		mParticles.Clear();
	}

	/// <summary>Spawns particles at random places within width x height from time on.</summary>
	public void StartRandom(float time, float width, float height)
	{
		mTime = time;
		for (int i = mParticles.Count; i < MaxCount; ++i)
		{
			Particle p = new Particle();
			p.start = time + Random.Range(0f, LifeTime);
			p.from = new Vector2(Random.Range(-width, width) * 0.5f, Random.Range(-height, height) * 0.5f);
			p.velocity = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * Size * 4f;
			mParticles.Add(p);
		}
	}

	/// <summary>Moves the clock; with loop, a particle past its life starts again.</summary>
	public void UpdateParticles(float time, bool loop)
	{
		mTime = time;
		for (int i = mParticles.Count - 1; i >= 0; --i)
		{
			Particle p = mParticles[i];
			if (time - p.start < LifeTime) continue;
			if (loop) p.start = time;
			else mParticles.RemoveAt(i);
		}
	}

	public void RenderParticles()
	{
		for (int i = 0; i < mParticles.Count; ++i)
		{
			Particle p = mParticles[i];
			float age = mTime - p.start;
			if (age < 0f) continue;
			UIBatchPolySprite.PolyCache info = (UIBatchPolySprite.PolyCache)PolySprite.RenderSprite(i);
			Vector2 c = p.from + p.velocity * age;
			float h = Size * 0.5f;
			info.pos[0] = new Vector2(c.x - h, c.y + h);
			info.pos[1] = new Vector2(c.x + h, c.y + h);
			info.pos[2] = new Vector2(c.x + h, c.y - h);
			info.pos[3] = new Vector2(c.x - h, c.y - h);
			info.start = 0;
			info.count = 1;
			info.color = new Color(1f, 1f, 1f, mForceAlpha * (1f - age / LifeTime));
		}
	}
}
