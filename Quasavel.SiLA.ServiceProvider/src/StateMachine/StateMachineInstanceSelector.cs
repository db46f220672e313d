using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Quasavel.SiLA.ServiceProvider.StateMachine
{
    /// <summary>
    /// Holds the state machine context of one service host; the service methods fetch it through
    /// <see cref="ServiceLocator"/>.
    /// </summary>
    public sealed class StateMachineInstanceSelectorExtension : IExtension<ServiceHostBase>
    {
        public ISiLAStateMachineContext StateMachineInstance { get; private set; }

        public StateMachineInstanceSelectorExtension(ISiLAStateMachineContext stateMachineInstance)
        {
            StateMachineInstance = stateMachineInstance;
        }

        public void Attach(ServiceHostBase owner)
        {
        }

        public void Detach(ServiceHostBase owner)
        {
        }
    }

    /// <summary>
    /// Binds a state machine context to the host it is added to.
    /// </summary>
    public sealed class StateMachineInstanceSelectorBehavior : IServiceBehavior
    {
        private ISiLAStateMachineContext stateMachineInstance;

        public StateMachineInstanceSelectorBehavior(ISiLAStateMachineContext stateMachineInstance)
        {
            this.stateMachineInstance = stateMachineInstance;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            serviceHostBase.Extensions.Add(new StateMachineInstanceSelectorExtension(stateMachineInstance));
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    /// <summary>
    /// Finds the extensions of the service host that is answering the current call.
    /// </summary>
    public sealed class ServiceLocator
    {
        private static readonly ServiceLocator instance = new ServiceLocator();

        public static ServiceLocator Instance
        {
            get { return instance; }
        }

        private ServiceLocator()
        {
        }

        public T GetService<T>() where T : class, IExtension<ServiceHostBase>
        {
            return OperationContext.Current.Host.Extensions.Find<T>();
        }
    }
}
