/*
 * At Start, finds the inspector-configured entry whose DeviceSpec matches the current device tier
 * and sets Application.targetFrameRate from its settings; with no matching entry the frame rate is
 * left unchanged.
 */
using System;
using MelriLor.Core;
using UnityEngine;

public class PerformanceTuning : Singleton<PerformanceTuning>
{
    //-- Inspector
    [SerializeField]
    private SpecPerformanceMapping[] m_performanceMappings = new SpecPerformanceMapping[0];
    
    private void Start()
    {
        DeviceSpec specLevel = GetCurrentDeviceSpec();

        SpecPerformanceMapping mapping = Array.Find(m_performanceMappings, (m) => { return m.DeviceSpec == specLevel; } );
        if (mapping != null)
        {
            Application.targetFrameRate = mapping.Settings.FrameRate;
        }
    }

    public DeviceSpec GetCurrentDeviceSpec()
    {
        // Every device is reported as Standard, so only the Standard mapping is ever applied.
        return DeviceSpec.Standard;
    }

    public enum DeviceSpec
    {
        Low,
        Standard,
        High
    }

    [Serializable]
    public class SpecPerformanceMapping
    {
        public DeviceSpec DeviceSpec;
        public PerformanceSettings Settings;
    }

	[Serializable]
    public struct PerformanceSettings
    {
        public int FrameRate;
    }
}
