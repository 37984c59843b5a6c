/*
 * Looks up the teammate for the serialized identifier in TeammateManager at start and hands it to
 * this object's required TeammatePanel.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent (typeof (TeammatePanel))]
public class SpecificTeammate : MonoBehaviour 
{
  [SerializeField]
  private string _identifier;

  void Start()
  {
    GetComponent<TeammatePanel>().SetTeammate((Teammate) TeammateManager.instance.TeammateForIdentifier (_identifier));
  }
}
