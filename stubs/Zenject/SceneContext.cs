// Stand-in for Zenject's SceneContext and MonoInstaller: in Awake the context runs the installers' InstallBindings, then injects every MonoBehaviour of its scene (inactive ones too); a scene loaded over another resolves through the context whose contract name it names as parent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container;

        public virtual void InstallBindings() { }
    }

    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public List<string> ContractNames = new List<string>();
        public List<string> ParentContractNames = new List<string>();

        public DiContainer Container { get; private set; }

        void Awake()
        {
            SceneContext parent = FindObjectsOfType<SceneContext>().FirstOrDefault(c => c != this && c.ContractNames.Intersect(ParentContractNames).Any());
            Container = parent != null ? new DiContainer(parent.Container) : new DiContainer();
            List<MonoInstaller> installers = Installers.Count > 0 ? Installers : GetComponents<MonoInstaller>().ToList();
            foreach (MonoInstaller installer in installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                    Container.InjectOnce(behaviour);
            Container.InjectBoundInstances();
        }
    }
}
