// Stand-in for I2 Localization: the Localize component, its callback, LocalizationParamsManager and TermsPopup.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public enum TermModification
		{
			DontModify,
			ToUpper
		}

		public static string MainTranslation;

		private string _term = string.Empty;

		public TermModification PrimaryTermModifier = TermModification.DontModify;
		public EventCallback LocalizeCallBack = new EventCallback();

		public string Term
		{
			get { return _term; }
			set { SetTerm(value); }
		}

		private void OnEnable()
		{
			OnLocalize();
		}

		public void SetTerm(string primary, string secondary = null)
		{
			if (!string.IsNullOrEmpty(primary))
			{
				_term = primary;
			}
			OnLocalize(true);
		}

		public void OnLocalize(bool Force = false)
		{
			if (!Force && !isActiveAndEnabled)
			{
				return;
			}
			string translation = LocalizationManager.GetTermTranslation(_term);
			if (string.IsNullOrEmpty(translation))
			{
				return;
			}
			if (LocalizeCallBack != null && LocalizeCallBack.HasCallback())
			{
				MainTranslation = translation;
				LocalizeCallBack.Execute(this);
				translation = MainTranslation;
			}
			if (translation != null && PrimaryTermModifier == TermModification.ToUpper)
			{
				translation = translation.ToUpper();
			}
			translation = LocalizationManager.ApplyLocalizationParams(translation, gameObject);
			Text text = GetComponent<Text>();
			if (text != null && translation != null)
			{
				text.text = translation;
			}
		}
	}

	[Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;

		internal bool HasCallback()
		{
			return Target != null && !string.IsNullOrEmpty(MethodName);
		}

		internal void Execute(UnityEngine.Object sender)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = Target.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(MethodName, flags, null, Type.EmptyTypes, null);
				if (method == null)
				{
					continue;
				}
				try
				{
					method.Invoke(Target, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return;
			}
		}
	}

	public class LocalizationParamsManager : MonoBehaviour
	{
		private readonly Dictionary<string, string> _params = new Dictionary<string, string>();

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			_params[ParamName] = ParamValue;
			if (localize)
			{
				Localize localizer = GetComponent<Localize>();
				if (localizer != null)
				{
					localizer.OnLocalize();
				}
			}
		}

		internal string GetParameterValue(string ParamName)
		{
			string value;
			return _params.TryGetValue(ParamName, out value) ? value : null;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TermsPopupAttribute : PropertyAttribute
	{
	}
}
