using Core.QuestSystem;
using Core.QuestSystem.Data;
using Core.QuestSystem.Observers;
using UnityEngine;
using Zenject;

/// <summary>
/// The game scene's installer: binds what the [Inject] members of the scene ask for, the signals
/// the game fires for the quest system and the quest system itself (its two scene components are
/// set on the installer as the scene does).
/// </summary>
public class GameInstaller : MonoInstaller
{
    [SerializeField] private QuestGameManager _questGameManager;
    [SerializeField] private QuestTracker _questTracker;

    public override void InstallBindings()
    {
        Container.DeclareSignal<PlayerSignal>();
        Container.DeclareSignal<InventorySignal>();
        Container.DeclareSignal<CraftSignal>();
        Container.DeclareSignal<AttackSignal>();
        Container.DeclareSignal<EventAggregatorSignal>();

        Container.Bind<EventAggregator>().AsSingle();
        Container.Bind<QuestDataController>().AsSingle();
        Container.Bind<QuestBuilder>().AsSingle();
        Container.Bind<ObserverFactory>().AsSingle();
        Container.BindInstance(_questGameManager);
        Container.BindInstance(_questTracker);
    }
}
