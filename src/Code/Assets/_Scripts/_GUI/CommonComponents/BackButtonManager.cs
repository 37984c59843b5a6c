using System;
using System.Collections.Generic;
using UnityEngine;

public class BackButtonManager : Singleton<BackButtonManager>
{
    public bool backButtonEnabled = true;
    public bool autoRemove = true;

    public Action OnEmptyStackBackButtonPressed;

    private readonly List<Action> _actions = new List<Action>();

    public void PushAction(Action action)
    {
        _actions.Add(action);
    }

    public void PopAction(Action action)
    {
        int index = _actions.LastIndexOf(action);
        if (index >= 0)
        {
            _actions.RemoveAt(index);
        }
    }

    private void Update()
    {
        if (!backButtonEnabled || !Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        if (_actions.Count == 0)
        {
            if (OnEmptyStackBackButtonPressed != null)
            {
                OnEmptyStackBackButtonPressed();
            }
            return;
        }

        Action action = _actions[_actions.Count - 1];
        if (autoRemove)
        {
            _actions.RemoveAt(_actions.Count - 1);
        }
        action();
    }
}
