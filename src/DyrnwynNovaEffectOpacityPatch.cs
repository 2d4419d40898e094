/*
 * Halves the opacity of the fire and smoke particle systems in the fireball explosion spawned when
 * a marked Dyrnwyn nova Aoe initiates. The EffectList.Create postfix acts only while
 * DyrnwynNovaInitiatePatch holds an active nova and the list being created is that Aoe's initiate
 * effect. It then walks the child particle systems, inactive ones included, and picks them out by
 * name.
 */
using HarmonyLib;
using UnityEngine;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
    internal static class DyrnwynNovaEffectOpacityPatch
    {
        private const float FlameAndSmokeAlpha = 0.5f;

        private static void Postfix(EffectList __instance, GameObject[]? __result)
        {
            var aoe = DyrnwynNovaInitiatePatch.ActiveNova;
            if (aoe == null || __instance != aoe.m_initiateEffect || __result == null)
            {
                return;
            }

            foreach (var effect in __result)
            {
                if (effect == null || !effect.name.StartsWith("fx_fireball_staff_explosion"))
                {
                    continue;
                }

                foreach (var particleSystem in effect.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (particleSystem.gameObject.name == "fire" || particleSystem.gameObject.name == "smoke")
                    {
                        SetParticleOpacity(particleSystem, FlameAndSmokeAlpha);
                    }
                }
            }
        }

        /// <summary>
        /// Fades future particles through the start colour, but only when that colour is a single
        /// colour, and always fades the particles already alive. Other start colour modes only get
        /// the second step. At opacity 0.5, an alpha of 0.8 becomes 0.4.
        /// </summary>
        private static void SetParticleOpacity(ParticleSystem particleSystem, float opacity)
        {
            var main = particleSystem.main;
            var startColor = main.startColor;
            if (startColor.mode == ParticleSystemGradientMode.Color)
            {
                var color = startColor.color;
                color.a *= opacity;
                main.startColor = new ParticleSystem.MinMaxGradient(color);
            }

            // Sized to maxParticles so GetParticles can return every live particle; only the first
            // count entries are written back.
            var particles = new ParticleSystem.Particle[main.maxParticles];
            int count = particleSystem.GetParticles(particles);
            for (int i = 0; i < count; i++)
            {
                Color color = particles[i].startColor;
                color.a *= opacity;
                particles[i].startColor = color;
            }

            particleSystem.SetParticles(particles, count);
        }
    }
}
