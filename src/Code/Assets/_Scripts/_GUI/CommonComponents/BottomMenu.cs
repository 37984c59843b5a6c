/*
 * Coordinates the bottom tab buttons found among its children. Opening, closing and querying tabs
 * all go through the button at the index equal to the Tab value. Every button click raises
 * OnTabChanged with whichever tab is then active. An optional OpenContext records why a tab was
 * opened until it is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using IdleEngine.Modules;

public class BottomMenu : SceneSingleton<BottomMenu>
{
    /// <summary>
    /// Each value except None indexes the tabs array, so the child buttons must appear in the order
    /// Player, Teammates, Events, Shop.
    /// </summary>
    public enum Tab
    {
        None = -1,
        Player, // 0
        Teammates,
        Events,
        Shop,
    };

    public enum OpenContext
    {
        None,
        HireTeammate,
    }

    public OpenContext CurrentOpenContext { get; protected set; }

    public event Action<Tab> OnTabChanged;

    BottomMenuButton[] tabs;

    protected override void Awake ()
    {
        base.Awake();
        tabs = GetComponentsInChildren<BottomMenuButton>();
    }

    void Start ()
    {
        for (int b = 0; b < tabs.Length; b++)
        {
            tabs[b].OnTabClicked += OnTabClicked;
        }
    }

    void OnDestroy()
    {
        for (int b = 0; b < tabs.Length; b++)
        {
            tabs[b].OnTabClicked -= OnTabClicked;
        }
    }

    /// <summary>
    /// The button's OnClick toggles its tab, so activating a tab that is already open closes it.
    /// Passing None would index −1.
    /// </summary>
    public void ActivateTab(Tab tab, OpenContext context = OpenContext.None)
    {
        CurrentOpenContext = context;
        tabs[(int)tab].OnClick();
    }

    public void ClearOpenContext()
    {
        CurrentOpenContext = OpenContext.None;
    }

    public void OnTabClicked()
    {
        if (OnTabChanged != null)
        {
            OnTabChanged(ActiveTab());
        }
    }

    /// <summary>
    /// Returns the first tab whose panel counts as active. By default a tab that is sliding in
    /// counts and one that is sliding out does not.
    /// </summary>
    public Tab ActiveTab (bool includeIfAnimatingIn = true, bool includeIfAnimatingOut = false)
    {
        for (int t = 0; t < tabs.Length; t++)
        {
            if (tabs[t].IsPanelActive(includeIfAnimatingIn, includeIfAnimatingOut))
            {
                return (Tab)t;
            }
        }

        return Tab.None;
    }

    public void DismissTab(bool animate = true)
    {
        Tab activeTab = ActiveTab();
        if (activeTab != Tab.None)
        {
            if (animate)
            {
                ActivateTab(activeTab); // will close existing tab
            }
            else
            {
                // The instant path clears the context itself, then calls OnTabClicked so listeners
                // still get OnTabChanged.
                CurrentOpenContext = OpenContext.None;
                tabs[(int)activeTab].CloseImmediately();
                OnTabClicked();
            }
        }
    }

    public void SetTabsEnabled(bool enabled)
    {
        for (int t = 0; t < tabs.Length; t++)
        {
            tabs[t].GetComponent<Button>().interactable = enabled;
        }
    }
}
