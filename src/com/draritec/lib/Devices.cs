/*
 * Picks per-device settings by matching the lowercased SystemInfo.deviceModel against fixed model
 * lists: a requested webcam resolution at 30 frames per second, and whether the gyroscope should
 * be trusted. Unlisted models fall back to a 640 by 480 request or to Unity's own gyroscope flag.
 * It also reports whether any camera that is not front-facing is present.
 */
using UnityEngine;

namespace com.draritec.lib {
	public static class Devices {
		public static WebCamTexture GetWebcamTexture(string device) {
			// In the editor no size is requested, so the texture uses WebCamTexture's defaults;
			// the model lists below apply only on devices.
			if (Application.isEditor) return new WebCamTexture(device);
			
			// Matching is exact after ToLowerInvariant, so a model string must appear here in
			// lowercase, including punctuation such as the comma in "iphone5,1".
			switch (SystemInfo.deviceModel.ToLowerInvariant()) {
				case "samsung galaxy nexus":
				case "samsung gt-p3110":
				case "samsung gt-p5110":
				case "tesco hudl ht7s3":
				case "sony ericsson lt26i":
					// Width and height are requests passed to WebCamTexture; the camera may
					// deliver a different size.
					return new WebCamTexture(device, 640, 480, 30);
					
				case "samsung gt-i9100":
				case "samsung gt-i9100g":
				case "samsung gt-i9100p":
				case "samsung gt-i9100t":
				case "samsung gt-i9210t":
				case "samsung sgh-i757m":
				case "samsung sgh-i727r":
				case "samsung sgh-i927":
				case "samsung sgh-t989d":
				case "samsung gt-i9108":
				case "samsung isw11sc":
				case "samsung sc-02c":
				case "samsung shw-m250l":
				case "samsung shw-m250s":
				case "samsung sgh-i777":
				case "samsung sgh-i727":
				case "samsung sph-d710":
				case "samsung sgh-t989":
				case "samsung sch-r760":
				case "samsung gt-i9105/p":
					return new WebCamTexture(device, 800, 480, 30);
					
				case "samsung gt-i9300":
				case "samsung gt-i9505":
				case "asus nexus 7":
					return new WebCamTexture(device, 960, 720, 30);
					
				case "lge nexus 4":
				case "lge nexus 5":
				case "samsung nexus 10":
				case "htc htc one":
					return new WebCamTexture(device, 1280, 720, 30);
					
				case "samsung gt-n7100":
				case "samsung sm-n900":
				case "samsung sm-n9005":
				case "samsung sm-n900a":
				case "samsung sm-n900t":
				case "samsung sm-n900v":
				case "samsung sm-n900s":
				case "samsung sm-n900r4":
				case "samsung sm-n900p":
					return new WebCamTexture(device, 1280, 720, 30);
				
				case "iphone3,1":
					return new WebCamTexture(device, 480, 360, 30);
					
				case "iphone4,1":
					return new WebCamTexture(device, 640, 480, 30);
				
				case "iphone5,1":
				case "iphone5,2":
				case "iphone5,3":
				case "iphone5,4":
					return new WebCamTexture(device, 1280, 720, 30);
				
				case "iphone6,1":
				case "iphone6,2":
				case "iphone7,1":
				case "iphone7,2":
					return new WebCamTexture(device, 1920, 1080, 30);
				
				case "ipad2,1":
				case "ipad2,2":
				case "ipad2,3":
				case "ipad2,4":
				case "ipad2,5":
				case "ipad2,6":
				case "ipad2,7":
				case "ipad3,1":
				case "ipad3,2":
				case "ipad3,3":
					return new WebCamTexture(device, 640, 480, 30);
				
				case "ipad3,4":
				case "ipad3,5":
				case "ipad3,6":
					return new WebCamTexture(device, 1280, 720, 30);
				
				case "ipad4,1":
				case "ipad4,2":
				case "ipad4,3":
				case "ipad4,4":
				case "ipad4,5":
				case "ipad4,6":
				case "ipad4,7":
				case "ipad4,8":
				case "ipad4,9":
					return new WebCamTexture(device, 1920, 1080, 30);
				
				default:
					// Unmatched models are logged through DevPanel with their lowercased name,
					// then get the same 640 by 480 request as the first group.
					DevPanel.Log("Devices.GetWebcamTexture: Unknown device '" + SystemInfo.deviceModel.ToLowerInvariant() + "'");
					return new WebCamTexture(device, 640, 480, 30);
			}
		}
        
		public static bool HasReliableGyro() {
			// Listed models report false even if the hardware claims a gyroscope; every other
			// model defers to SystemInfo.supportsGyroscope, so an unlisted device without one also
			// gets false.
			switch (SystemInfo.deviceModel.ToLowerInvariant()) {
				case "samsung sm-n900":
				case "samsung sm-n9005":
				case "samsung sm-n900a":
				case "samsung sm-n900t":
				case "samsung sm-n900v":
				case "samsung sm-n900s":
				case "samsung sm-n900r4":
				case "samsung sm-n900p":
				case "samsung gt-i9100":
				case "samsung gt-i9100g":
				case "samsung gt-i9100p":
				case "samsung gt-i9100t":
				case "samsung gt-i9210t":
				case "samsung sgh-i757m":
				case "samsung sgh-i727r":
				case "samsung sgh-i927":
				case "samsung sgh-t989d":
				case "samsung gt-i9108":
				case "samsung isw11sc":
				case "samsung sc-02c":
				case "samsung shw-m250l":
				case "samsung shw-m250s":
				case "samsung sgh-i777":
				case "samsung sgh-i727":
				case "samsung sph-d710":
				case "samsung sgh-t989":
				case "samsung sch-r760":
				case "samsung gt-i9105/p":
				case "samsung galaxy nexus":
					return false;
				
				default:
					return SystemInfo.supportsGyroscope;
			}
		}

		public static bool HasBackCamera() {
			// Returns true on the first camera that is not front-facing; with no cameras at all,
			// or only front-facing ones, the result is false.
			foreach (WebCamDevice camera in WebCamTexture.devices) {
				if (!camera.isFrontFacing) return true;
			}
			return false;
		}
	}
}
