using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using com.draritec.lib;

/// <summary>
/// Static registry of images keyed by id; Init must run before Register, GetInfo or Replace, since
/// the dictionary and queue are created there.
/// </summary>
public static class Images
{
	public class ImageInfo
	{
		// Public Properties ...
		public string id { get; private set; }
		public bool   isStreamingAsset { get; private set; }
		public bool   isDownloading { get; private set; }
		public bool   isMissing { get; private set; }
		public Texture texture { get; private set; }
		public object userData { get; set; } // can be used by callers to associate arbitrary objects with the loader
		public string url { get; private set; }

		/// <summary>
		/// An image counts as available once it ships with the build or a previous session flagged
		/// it as downloaded; the flag lives in PlayerPrefs, so it survives restarts even if the
		/// cached file does not.
		/// </summary>
		public bool isAvailable { get { return isStreamingAsset || isDownloaded; } }
		public bool isDownloaded
		{	
			get {   
				// Any stored value other than 0 reads as downloaded; an id never stored reads as
				// not downloaded.
				return PlayerPrefs.GetInt("ImageInfo_isDownloaded_" + id, 0) == 0 ? false : true;
			}	
			private set {	
				PlayerPrefs.SetInt("ImageInfo_isDownloaded_" + id, value ? 1 : 0 );
				// Saved immediately so a cached file is not fetched again if the app quits before
				// the next save.
				PlayerPrefs.Save();
			}
		}

		// callback for a completed load
		Action<ImageInfo> OnComplete;
		WWW www;

		// constructor ...
		public ImageInfo( string id , string url = null , bool persistentDataOnly = false )
		{
			this.id = id;
			this.url = url;

			isDownloading = false;
			isMissing = false;
			// Checked before the downloaded flag, so a bundled asset is never queued for download.
			isStreamingAsset = Build.StreamingAssetExists( id ); 

			if (persistentDataOnly)
			{
				if (File.Exists(Path.Combine(Application.persistentDataPath, id))) {
					isMissing = false;
					isDownloaded = true;
				}
				else {
					isMissing = true;
					isDownloaded = false;
				}
			}

			// Only images with no local source are queued; when the queue rejects an entry it is
			// never fetched unless added again.
			if ( !isStreamingAsset && !isDownloaded && !isMissing ) {
				Images.AddToLoaderQueue( this );
			}
		}

		// starts downloading an image by invoking the WWW layer
		public void StartDownload()
		{
			// Without a per-image url and a base URL there is nowhere to fetch from, so the image
			// is marked missing and never retried by the queue.
			if (string.IsNullOrEmpty(url) && String.IsNullOrEmpty( Images.baseURL ))
			{
				DevPanel.Log("Images: Cannot download " + id + ": BaseURL is not configured and no alternative URL supplied");
				isMissing = true;
				return;
			}

			if ( isDownloading ) {
				return;
			}

			if ( isMissing ) {
				return;
			}

			isDownloading = true;
			string u = Images.baseURL + id;
			// A per-image url overrides the base URL plus id.
			if (!string.IsNullOrEmpty(url)) u = url;
			www = new WWW( u );
			// Completion is polled each update instead of awaited; the listener is removed in
			// OnUpdate once the request finishes.
			Events.Listen( "events_update" , this.OnUpdate );
		}
		
		// checks if the WWW async load has completed and caches the result ...
		void OnUpdate()
		{
			if ( !www.isDone ) {
				return;
			}
			Events.Forget( "events_update" , this.OnUpdate );
			isDownloading = false;
			if ( !string.IsNullOrEmpty( www.error ) ) {
				DevPanel.Log("Images: Failed to download " + www.url + ": " + www.error);
				isMissing = true;
				return;
			}

			// The id is used as a relative path, so an id with folders produces matching
			// subfolders under persistent storage.
			string storagePath = Path.Combine( Application.persistentDataPath, id ); // path for permanent local storage
			string storageFolder = Path.GetDirectoryName( storagePath );

			Directory.CreateDirectory( storageFolder );
			File.WriteAllBytes( storagePath , www.bytes );
			DevPanel.Log("Images: Cached " + www.url + " to " + storagePath );
			isDownloaded = true;

			// Only loads the texture if a caller is waiting; otherwise the file is just cached for
			// a later LoadImage.
			if (OnComplete != null)
				Textures.LoadFromPersistentStorage( id , this.OnLoaded );
		}

		// public interface for loading an image
		public void LoadImage( Action<ImageInfo> OnComplete )
		{
			// if already loaded, forward it to OnComplete right away
			if ( texture != null ) {
				OnComplete(this);
				return;
			}

			// if it's neither in Streaming Assets, or is downloaded, then we can't do anything now ...
			if (!isAvailable) {
				// A missing image drops the callback, so the caller is never notified.
				if ( isMissing ) {
					return;
				}

				// Kept until the download finishes; a second call before then replaces the first
				// callback.
				this.OnComplete = OnComplete;

				return;
			}

			this.OnComplete = OnComplete;

			if ( isStreamingAsset ) {
				Textures.LoadFromStreamingAssets( id , this.OnLoaded );
			}
			// If both flags are set, both loaders run and OnLoaded fires twice, with the callback
			// only reaching the first.
			if ( isDownloaded ) {
				Textures.LoadFromPersistentStorage( id , this.OnLoaded );
			}
		}

		// public interface unload image from texture, this will garbage collect texture if all references are freed
		public void UnloadImage()
		{
			this.texture = null;
		}

		// local callback invoked by the image loaders once the local image was loaded ...
		private void OnLoaded( Texture texture )
		{
			this.texture = texture;

			if (OnComplete != null)
				this.OnComplete(this);
			// Cleared so a later texture load does not call the old caller again.
			this.OnComplete = null;
		}
	}

	// BEGIN STATICS ...
	private static string baseURL;
	/// <summary>
	/// Upper bound on simultaneous downloads; only the first this many queue entries are looked at
	/// per update.
	/// </summary>
	public static int workers = 3; // number of image loader "workers" to spawn
	private static Dictionary<string,ImageInfo> assets;
	private static List<ImageInfo> loadQueue;

	public static void Init()
	{
		assets = new Dictionary<string,ImageInfo>();
		loadQueue = new List<ImageInfo>();

		Events.Listen( "events_update" , OnUpdate );
	}

	public static void SetBaseURL(string url) {
		baseURL = url;
	}

	/// <summary>
	/// The first registration of an id wins; a later url for the same id is ignored.
	/// </summary>
	public static void Register( string id , bool silent = false , string url = null )
	{
		if ( assets.ContainsKey( id ) ) {
			if (!silent) {
				DevPanel.Log("Images.Register: Duplicate ID " + id);
			}
			return;
		}

		ImageInfo info = new ImageInfo ( id , url , false );
		assets.Add ( id , info );
	}

	public static void RegisterPersistentData( string id , bool silent = false )
	{
		if ( assets.ContainsKey( id ) ) {
			if (!silent) {
				DevPanel.Log("Images.Register: Duplicate ID " + id);
			}
			return;
		}
		
		ImageInfo info = new ImageInfo ( id , null , true );
		assets.Add ( id , info );
	}

	// looks for an Image Info object ...
	public static ImageInfo GetInfo(string id)
	{
		if (!assets.ContainsKey(id)) return null;
		return assets[id];
	}

	// image replaces an existing image placeholder
	// this helps avoid having to instantiate textures as objects
	// but the image is from source ...
	public static void Replace( Image placeholder , string id )
	{
		ImageInfo info = GetInfo(id);
		if (info == null ) {
			DevPanel.Log("Images.Replace: ImageInfo is null for " + id);
			return;
		}

		// Images still downloading are not shown; Replace must be called again once they are
		// available.
		if (!info.isAvailable) {
			return;
		}

		if ( placeholder == null ) {
			DevPanel.Log("Images.Replace: Placeholder is null for " + id);
			return;
		}

		// The placeholder rides on userData because the callback is static; a second Replace on
		// the same id before loading ends overwrites it.
		info.userData = placeholder;
		info.LoadImage( ReplaceImage );
	}

	private static void ReplaceImage( ImageInfo info )
	{
		Image placeholder = info.userData as Image;
		info.userData = null;
		if ( info.texture == null ) {
			// No texture means loading failed, so the placeholder stays visible.
			placeholder.enabled = true;
			return;
		}

		placeholder.enabled = false;
		// The name prefix is what DisposeReplacement searches for to remove this object.
		GameObject go = new GameObject( "ReplacedImage-" + info.id );
		RawImage image = go.AddComponent<RawImage>();
		image.transform.SetParent (placeholder.transform);
		image.transform.localScale = Vector3.one;
		image.transform.localPosition = Vector3.zero;
		// Sized to fit the texture inside the placeholder, keeping the texture's proportions
		// rather than stretching.
		image.rectTransform.sizeDelta = ScreenSize.BestFitSize( 
		                                                       placeholder.rectTransform.sizeDelta.x, 
		                                                       placeholder.rectTransform.sizeDelta.y,
		                                                       info.texture.width, 
		                                                       info.texture.height,
		                                                       false );
		image.texture = info.texture;
	}

	public static void DisposeReplacement( Image placeholder , string id , bool showPlaceholder = false )
	{
		ImageInfo info = GetInfo( id );
		if ( info == null || !info.isAvailable ) {
			return;
		}

		// tell the GC we don't need this texture anymore
		info.UnloadImage();

		// destroy the game object (which holds reference to the texture)
		GameObject.Destroy( GameObjects.FindNested( placeholder.gameObject , "ReplacedImage-" + info.id ) );
		if ( showPlaceholder ) {
			placeholder.enabled = true;
		}
	}

	public static void AddToLoaderQueue( ImageInfo info )
	{
		if ( loadQueue.Contains( info ) ) {
			return;
		}
		if ( info.isStreamingAsset ) {
			return;
		}
		if (info.isDownloaded) {
			return;
		}
		if (info.isMissing) {
			return;
		}
		loadQueue.Add( info );
	}
	
	private static void OnUpdate()
	{
		// Count is re-read every pass, so removing an entry pulls the next one into the worker
		// window within the same update.
		for ( int i = 0 ; i < Mathf.Min ( workers , loadQueue.Count ) ; i++ )
		{
			ImageInfo info = loadQueue[i];
			if (info.isMissing || info.isDownloaded) {
				loadQueue.RemoveAt(i); // we don't need to download the image
				// Step back so the entry shifted into this slot is not skipped.
				i--;
			} else {
				if (!info.isDownloading) {
					info.StartDownload ();
				}
				if ( info.isDownloaded ) { // it's already been downloaded
					loadQueue.RemoveAt(i); // yup, do not do it anymore
					i--;
				}
			}
		}
	}
}
