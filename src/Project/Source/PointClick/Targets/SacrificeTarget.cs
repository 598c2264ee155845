/*
 * Totem target that runs a ritual for a golem. It removes each following villager, raises the
 * golem's max health per villager, plays sound and effects, and then asks the current wave system
 * to start a wave. Primary and secondary clicks go through the shared selection service with this
 * object's highlight.
 */
using Project.Source.Tutorial;
using Project.Source.UnitsBehaviour.Golem;
using Project.Source.UnitsBehaviour.Villager;
using UnityEngine;

namespace Project.Source.PointClick.Targets
{
    /// <summary>
    /// Ритуальная цель: жертвоприношение крестьян, следующих за големом. Основное действие — выделение,
    /// дополнительное — выбор цели команды.
    /// Каждая жертва увеличивает максимум здоровья голема.
    /// </summary>
    public sealed class SacrificeTarget : MonoBehaviour, IPrimaryInteractable, ISacrificeTarget,
        ISecondaryInteractable
    {
        [SerializeField]
        private Transform _ritualPoint;

        [SerializeField]
        private float m_HpIncreasePerSacrifice = 70f;

        [SerializeField]
        private AudioSource _burnSoundSource;

        [SerializeField]
        private SacrificeRitualFx _ritualFx;

        private UnitHighlightBinding _highlight;
        private Collider _collider;

        public Transform RitualPoint => _ritualPoint != null ? _ritualPoint : transform;

        private void Awake()
        {
            _highlight = new UnitHighlightBinding(transform);
            _collider = GetComponent<Collider>();
            // Registered in Awake for the object's whole lifetime; it is unregistered only on
            // destroy.
            TutorialColliderRegistry.Register(TutorialColliderGroup.SacrificeTotem, _collider);
        }

        private void OnDestroy()
        {
            TutorialColliderRegistry.Unregister(TutorialColliderGroup.SacrificeTotem, _collider);
        }

        public void OnPrimaryIntent(HitResult hit) =>
            PointClickServices.Instance?.Selection.SelectTarget(this, _highlight);

        public void OnSecondaryIntent(HitResult hit) =>
            PointClickServices.Instance?.Selection.SelectCommandTarget(this, _highlight);

        public void TryPerformRitual(GolemBehaviour golem)
        {
            if (golem == null)
            {
                return;
            }

            // No ritual happens while the current wave system forbids villager orders. With no
            // wave system at all, the ritual proceeds.
            if (WaveSystem.Current != null && !WaveSystem.Current.AllowsVillagerOrders)
            {
                return;
            }

            HealthComponent golemHealth = golem.GetComponent<HealthComponent>();
            int sacrificedCount = 0;

            foreach (VillagerBehaviour villager in golem.GetFollowersSnapshot())
            {
                if (villager == null || !villager.IsFollowingGolem)
                {
                    continue;
                }

                // Villagers are removed even if the golem has no HealthComponent, but they are
                // then not counted, so no sound or effects play. Example: three followers at 70
                // each raise max health by 210 in total.
                villager.RemoveForSacrifice();

                if (golemHealth != null)
                {
                    golemHealth.IncreaseMaxHealth(m_HpIncreasePerSacrifice);
                    sacrificedCount++;
                }
            }

            if (sacrificedCount > 0)
            {
                PlayBurnSound();
                _ritualFx?.Play(sacrificedCount);
                Debug.Log($"[{nameof(SacrificeTarget)}] Sacrificed {sacrificedCount} villager(s). " +
                          $"Golem max HP increased by {m_HpIncreasePerSacrifice} each.");
            }

            // Starts a wave with argument 5 whenever the checks above pass, even if nobody was
            // sacrificed.
            WaveSystem.Current?.StartWave(5f);
        }

        private void PlayBurnSound()
        {
            AudioSourceMixer.PlayOneShot(_burnSoundSource, false);
        }
    }
}
