/*
 * Gives a loaded component the host's services. Each getter hands back one instance the kernel
 * made with itself, so every caller shares the same engine, MetaWebEx, validator and mediator.
 * Actions are made on first request and kept by name, and a restart is only counted and printed.
 */
using System;
using System.Collections.Generic;
using CaptureCore;
using ManagedInterfaces;
using MetaWebEx;

/// <summary>The host's kernel: what the host owns and hands the components it loads.</summary>
public class HostKernel : ITormeraKernel
{
    class HostMediator : ICOMediatorManaged { }

    public CaptureCoreManaged Engine { get; } = new CaptureCoreManaged();
    public MetaWebExEngine MetaWebEx { get; } = new MetaWebExEngine();
    public FeaturesValidator FeaturesValidator { get; } = new FeaturesValidator();
    public ICOMediatorManaged Mediator { get; } = new HostMediator();
    public Dictionary<string, HostAction> Actions { get; } = new Dictionary<string, HostAction>();
    public int Restarts { get; private set; }

    public ICOMediatorManaged GetMediatorManaged() { return Mediator; }
    public IFeaturesValidator GetFeaturesValidator() { return FeaturesValidator; }
    public ICaptureCoreManaged GetCaptureCoreManaged() { return Engine; }
    public MetaWebExEngine GetMetaWebEx() { return MetaWebEx; }

    public ITormeraAction GetAction(string name)
    {
        HostAction action;
        // A name asked for the first time gets a new inactive action. Every later call with that
        // name returns the same object, so a component that switches it can be seen through
        // Actions.
        if (!Actions.TryGetValue(name, out action))
            Actions[name] = action = new HostAction();
        return action;
    }

    public void restartTormera()
    {
        Restarts++;
        Console.WriteLine("The host restarts.");
    }
}

/// <summary>A button of the host's UI that a component switches on and off.</summary>
public class HostAction : ITormeraAction
{
    public bool IsActive { get; private set; }

    public void setActionStatus(bool isActive) { IsActive = isActive; }
}
