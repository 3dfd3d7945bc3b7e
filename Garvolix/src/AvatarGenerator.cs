/*
 * Renders a character look into a RawImage through a thumbnail camera and either a male or a
 * female Spine avatar. Create renders at once, while CreateAsync queues jobs that one coroutine
 * renders one per frame. The first instance to wake becomes the static instance that both static
 * calls use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class AvatarGenerator : MonoBehaviour
{
	[SerializeField] private SpineAvatar ThumbSpineMale;
	[SerializeField] private SpineAvatar ThumbSpineFemale;
	[SerializeField] private Camera ThumbCamera;
	
	private static AvatarGenerator instance;

	private readonly Queue<AvatarGeneratorJob> jobs = new Queue<AvatarGeneratorJob>();
	
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	public static void Create(RawImage imageToFill, CharacterLook look, bool reloadSkeleton = false)
	{
		instance.Generate(imageToFill, look, reloadSkeleton);
	}
	
	private void Generate(RawImage imageToFill, CharacterLook look, bool reloadSkeleton = false)
	{
		// Ratios against a 1920x1080 reference: a 1920x1200 screen gives x 1, y about 1.11 and an
		// orthographic size of 0.9.
		float x = Screen.width / 1920f;
		float y = Screen.height / 1080f;
		float scale = x / y;

		RectTransform rect = (RectTransform) imageToFill.transform;
		int w = (int)(rect.rect.size.x * x);
		// Both sides scale by the width ratio: a 200x100 rect on a 960-wide screen gives a 100x50
		// texture.
		int h = (int)(rect.rect.size.y * x);

		SpineAvatar model = look.IsMale() ? ThumbSpineMale : ThumbSpineFemale;
		model.gameObject.SetActive(true);
		model.SetLook(look);
		
		if(reloadSkeleton)
		{
			model.ReloadSkeleton();
		}

		// A new render texture is made on every call and the previous one on the image is
		// released when the new one replaces it.
		RenderTexture texture = new RenderTexture(w, h, 0);
		// The camera is switched on only for this one manual Render, then turned off again with
		// both avatars hidden.
		ThumbCamera.gameObject.SetActive(true);
		ThumbCamera.enabled = true;
		ThumbCamera.orthographicSize = scale;
		ThumbCamera.targetTexture = texture;
		ThumbCamera.Render();
		ThumbCamera.targetTexture = null;
		ThumbCamera.enabled = false;
		ThumbCamera.gameObject.SetActive(false);
		ThumbSpineMale.gameObject.SetActive(false);
		ThumbSpineFemale.gameObject.SetActive(false);

		RenderTexture previous = imageToFill.texture as RenderTexture;
		if (previous != null)
		{
			previous.Release();
			Destroy(previous);
		}

		imageToFill.texture = texture;
	}

	private void Generate(AvatarGeneratorJob job)
	{
		Generate(job.image, job.look);
	}

	public static void CreateAsync(RawImage imageToFill, CharacterLook look)
	{
		instance.EnqueueJob(new AvatarGeneratorJob(imageToFill, look));
	}
	
	private void EnqueueJob(AvatarGeneratorJob job)
	{
		// A coroutine starts only when the queue was empty; a running one drains jobs added later,
		// because its loop checks the count again after each job.
		bool queueWasEmpty = jobs.Count == 0;
		
		jobs.Enqueue(job);

		if(queueWasEmpty)
		{
			StartCoroutine(GenerateAsync());
		}
	}

	private IEnumerator GenerateAsync()
	{
		while(jobs.Count > 0)
		{
			// Waits a frame before each job, so the renders are spread over frames.
			yield return null;
			
			AvatarGeneratorJob job = jobs.Dequeue();
			// Skips a job whose image has been destroyed or whose look is null.
			if (job.image != null && job.look != null)
			{
				Generate(job);
			}
		}
	}
	
	private struct AvatarGeneratorJob
	{
		public readonly RawImage image;
		public readonly CharacterLook look;

		public AvatarGeneratorJob(RawImage image, CharacterLook look)
		{
			this.image = image;
			this.look = look;
		}
	}
}
