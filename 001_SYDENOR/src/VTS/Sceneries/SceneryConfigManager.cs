/*
 * Applies lighting settings to one directional light, creating a soft-shadowed light when none is
 * assigned. It then rebuilds the ambient probe from the ambient light colour plus that light, and
 * asks global illumination to update the environment. SetSceneryConfig takes values from a
 * SceneryConfig, while SetDefaultConfig uses fixed values. The individual setters change a single
 * light property and leave the probe as it was.
 */
using UnityEngine;

namespace SYDENOR.VTS.Sceneries
{
	public class SceneryConfigManager : Singleton<SceneryConfigManager>
	{
		[SerializeField] private Light _dirLight;

		public Light DirLight => _dirLight;

		public void SetSceneryConfig(SceneryConfig config)
		{
			// Only this method and SetDefaultConfig create the light; the individual setters
			// assume one already exists.
			if (_dirLight == null)
			{
				_dirLight = new GameObject().AddComponent<Light>();
				_dirLight.name = "SceneLight_GENERATED";
				_dirLight.type = LightType.Directional;
				_dirLight.shadows = LightShadows.Soft;
			}

			SetLights(config);

			var probe = RenderSettings.ambientProbe;
			// The probe is a struct copy, so it is cleared, refilled with the ambient colour and
			// the light's current values, then assigned back to take effect.
			probe.Clear();
			probe.AddAmbientLight(RenderSettings.ambientLight);
			probe.AddDirectionalLight(_dirLight.transform.eulerAngles, _dirLight.color, _dirLight.intensity);
			RenderSettings.ambientProbe = probe;
			DynamicGI.UpdateEnvironment();
		}

		public void SetLights(SceneryConfig config)
		{
			SetLightColor(config.LightColor.Value);
			SetLightIntensity(config.LightIntensity.Value);
			SetLightOrientation(config.LightOrientation.Value);
			SetLightShadow(config.LightShadow.Value);
		}

		public void SetLightColor(Color color)
		{
			_dirLight.color = color;
		}

		public void SetLightIntensity(float intensity)
		{
			_dirLight.intensity = intensity;
		}

		public void SetLightOrientation(Vector2 orientation)
		{
			// The Vector2 widens to a Vector3 with z set to 0, so roll is always reset.
			_dirLight.transform.eulerAngles = orientation;
		}

		public void SetLightShadow(float shadow)
		{
			_dirLight.shadowStrength = shadow;
		}

		public void SetDefaultConfig()
		{
			if (_dirLight == null)
			{
				_dirLight = new GameObject().AddComponent<Light>();
				_dirLight.name = "SceneLight_GENERATED";
				_dirLight.type = LightType.Directional;
				_dirLight.shadows = LightShadows.Soft;
			}
			// Defaults to mid grey (128 of 255 on each channel) at intensity 0.6 with
			// full-strength shadows.
			_dirLight.color = ColorUtils.Rgb(128, 128, 128, 255);
			_dirLight.intensity = 0.6f;
			_dirLight.transform.eulerAngles = new Vector3(53f, 55f, 73f);
			_dirLight.shadowStrength = 1f;

			var probe = RenderSettings.ambientProbe;
			probe.Clear();
			probe.AddAmbientLight(RenderSettings.ambientLight);
			probe.AddDirectionalLight(_dirLight.transform.eulerAngles, _dirLight.color, _dirLight.intensity);
			RenderSettings.ambientProbe = probe;
			DynamicGI.UpdateEnvironment();
		}
	}
}
