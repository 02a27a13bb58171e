/*
 * Per-object lists of the environments and portals in effect, plus aux send values, null until
 * assigned.
 */
using System.Collections.Generic;

public class AkGameObjEnvironmentData
{
    // For environments
    public List<AkEnvironment> activeEnvironments = new List<AkEnvironment>();
	public List<AkEnvironmentPortal> activePortals = new List<AkEnvironmentPortal>();
	
	public AkAuxSendArray auxSendValues = null;
}
