/*
 * On Start, connects the FenbeLioManager on the same GameObject, guaranteed by RequireComponent,
 * using the serialized production connection settings.
 */
using UnityEngine;

using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

using MelriLor.Core;


[RequireComponent(typeof(FenbeLioManager))]
public class FenbeLioServerSelector : MonoBehaviour {
	[SerializeField] private ConnectionConfig m_productionServer;
	[SerializeField] private ConnectionConfig m_qaServer;

	void Start()
			{
				this.GetComponent<FenbeLioManager>().Connect(m_productionServer);
			}
   
}
