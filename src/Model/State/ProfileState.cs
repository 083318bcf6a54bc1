/*
 * Describes the device as six capability objects (CPU, RAM, vertex throughput, fill rate, quality
 * capability and build platform) plus a chosen DeviceQuality. GetForDefaults builds them and
 * registers them with the ProfileSelectionState base class.
 */
using BitCode.Profiles;
using RenmeVia.PlatformHandlers.Quality;
using RenmeVia.Profiles.Capabilities;

namespace Model.State
{
    public class ProfileState : ProfileSelectionState
    {
        public CpuCapability DeviceCpu { get; private set; }
        public RamCapability DeviceRam { get; private set; }
        public VertCapability DeviceVertCapability { get; private set; }
        public FillRateCapability DeviceFillRate { get; private set; }

        public QualityCapability QualityCapability { get; private set; }
        public DeviceQuality Quality { get; private set; }

        public PlatformCapability BuildPlatform { get; private set; }

        /// <summary>
        /// Used as they are when no PlatformCapabilities are given; they are also passed to
        /// GetLevelForCapability, where the argument's type decides which capability is read.
        /// </summary>
        const DeviceCpu DefaultCpuLevel = RenmeVia.Profiles.Capabilities.DeviceCpu.High;
        const DeviceRam DefaultRamLevel = RenmeVia.Profiles.Capabilities.DeviceRam.GB_6;
        const DeviceVertCapability DefaultVertsLevel = RenmeVia.Profiles.Capabilities.DeviceVertCapability.High;
        const DeviceFillRate DefaultFillRateLevel = RenmeVia.Profiles.Capabilities.DeviceFillRate.High;
        const DeviceQualityCapability DefaultQualityLevel = DeviceQualityCapability.High;
        const PlatformSelected DefaultPlatform = PlatformSelected.Standalone;

        /// <summary>
        /// Starts from the constant defaults, replaces each one with the value from
        /// defaultCapabilities when that object is given, wraps each value in its capability object
        /// and registers it. Quality stays High in either case.
        /// </summary>
        public static ProfileState GetForDefaults(PlatformCapabilities defaultCapabilities)
        {
            ProfileState state = new ProfileState();

            DeviceCpu cpu = DefaultCpuLevel;
            DeviceRam ram = DefaultRamLevel;
            DeviceVertCapability vertLevel = DefaultVertsLevel;
            DeviceFillRate fillRate = DefaultFillRateLevel;
            DeviceQualityCapability qualityCapability = DefaultQualityLevel;
            DeviceQuality quality = DeviceQuality.High;
            PlatformSelected platformSelected = DefaultPlatform;

            // With null capabilities every level keeps its constant default.
            if (defaultCapabilities != null)
            {
                    cpu = defaultCapabilities.GetLevelForCapability(DefaultCpuLevel);
                    ram = defaultCapabilities.GetLevelForCapability(DefaultRamLevel);
                    vertLevel = defaultCapabilities.GetLevelForCapability(DefaultVertsLevel);
                    fillRate = defaultCapabilities.GetLevelForCapability(DefaultFillRateLevel);
                    qualityCapability = defaultCapabilities.GetLevelForCapability(DefaultQualityLevel);
                    platformSelected = defaultCapabilities.GetLevelForCapability(DefaultPlatform);
            }

            state.DeviceCpu = new CpuCapability()
            {
                Level = cpu
            };

            state.DeviceRam = new RamCapability()
            {
                Level = ram
            };

            state.DeviceVertCapability = new VertCapability()
            {
                Level = vertLevel
            };
            state.DeviceFillRate = new FillRateCapability()
            {
                Level = fillRate
            };

            state.BuildPlatform = new PlatformCapability()
            {
                Level = platformSelected
            };

            state.QualityCapability = new QualityCapability()
            {
                Level = qualityCapability
            };

            state.Quality = quality;

            // Only the six capability objects are registered; Quality is a plain value and is not
            // registered.
            state.RegisterCapability(state.DeviceCpu);
            state.RegisterCapability(state.DeviceRam);
            state.RegisterCapability(state.DeviceVertCapability);
            state.RegisterCapability(state.DeviceFillRate);
            state.RegisterCapability(state.QualityCapability);
            state.RegisterCapability(state.BuildPlatform);

            return state;
        }

        /// <summary>
        /// Changes only Quality; QualityCapability and its registered level keep their values.
        /// </summary>
        public void SetQuality(DeviceQuality newQuality)
        {
            Quality = newQuality;
        }

        public ProfileState()
        {
        }
    }
}
