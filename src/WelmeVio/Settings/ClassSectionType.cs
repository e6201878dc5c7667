using WelmeVio.Runtime.Remoting;
using WelmeVio.Serialization.Stores;
using WelmeVio.Text;


namespace WelmeVio.Settings {
/// <summary>
/// How a settings class is sectioned, as the class declares it. Whatever the type, a class
/// that loads or saves itself has its own section, named after the class and, where it has key
/// settings, its key values; and an object held in a setting of another is saved inside that
/// object's section. The other names the settings classes carry are aliases of SingleOrContained.
/// </summary>
public enum ClassSectionType { Disabled, ContainedOnly, SingleOnly, SingleOrContained, ByKeyOnly, ByKeyOrContained, NoSection,
	None=NoSection,
	/// <summary>
	/// Every alias from here on is 3. Because the values are equal, two aliases cannot be separate
	/// case labels in one switch, Enum.Parse of any alias yields SingleOrContained, and ToString on
	/// the value 3 may return any of these names rather than SingleOrContained.
	/// </summary>
	AdminLocal=SingleOrContained, All=SingleOrContained, AppConfig=SingleOrContained,
	ApplicationAndUserSettings=SingleOrContained, Auto=SingleOrContained,
	BACKUP_ENGINE_NTBACKUP=SingleOrContained, Backup=SingleOrContained, BackupAdvantage=SingleOrContained,
	BackupDestination=SingleOrContained, BackupEngine=SingleOrContained,
	BackupEngineComponents=SingleOrContained, BackupScheme=SingleOrContained, BackupSet=SingleOrContained,
	BackupSetting=SingleOrContained, BackupTask=SingleOrContained, BinaryProp=SingleOrContained,
	BinarySerialized=SingleOrContained, ByObjectState=SingleOrContained, ByValue=SingleOrContained,
	CS_SECTION=SingleOrContained, Class=SingleOrContained, ClassInstance=SingleOrContained,
	ClassNameOnly=SingleOrContained, ClassSection=SingleOrContained, CloudSchedule=SingleOrContained,
	CollectionItem=SingleOrContained, Complex=SingleOrContained, ComplexType=SingleOrContained,
	Computer=SingleOrContained, Configuration=SingleOrContained, ConfigurationWithChildClasses=SingleOrContained,
	Current=SingleOrContained, CurrentAndStatic=SingleOrContained, Custom=SingleOrContained,
	Data=SingleOrContained, Default=SingleOrContained, DefaultsOnly=SingleOrContained,
	Dependant=SingleOrContained, Dependency=SingleOrContained, DerivedForm=SingleOrContained,
	DestinationBackup=SingleOrContained, DestinationScheme=SingleOrContained, Diagnostic=SingleOrContained,
	DontAllocate=SingleOrContained, DontEncrypt=SingleOrContained, Email=SingleOrContained,
	EmbeddedSection=SingleOrContained, Engine=SingleOrContained, EngineCatalogueOnly=SingleOrContained,
	EngineOptions=SingleOrContained, Enhanced=SingleOrContained, File=SingleOrContained,
	FileLocations=SingleOrContained, FileProtectionActivity=SingleOrContained, FileSelections=SingleOrContained,
	Full=SingleOrContained, General=SingleOrContained, Global=SingleOrContained, GlobalMachine=SingleOrContained,
	Group=SingleOrContained, GroupedSheduleLog=SingleOrContained, HKCU_Software_WelmeVio=SingleOrContained,
	/// <summary>
	/// Pairs such as INSTANCE and Instance, or USER and User, differ only in case; C# keeps them
	/// apart, and a case-insensitive parse of either still gives 3.
	/// </summary>
	HKLM=SingleOrContained, HiddenPay=SingleOrContained, ID=SingleOrContained, INSTANCE=SingleOrContained,
	Independent=SingleOrContained, IndependentGroup=SingleOrContained, Inline=SingleOrContained,
	Instance=SingleOrContained, InstanceOnly=SingleOrContained, Integration=SingleOrContained,
	Internal=SingleOrContained, Irregular=SingleOrContained, Job=SingleOrContained,
	Languagable=SingleOrContained, Lazarus=SingleOrContained, License=SingleOrContained, Local=SingleOrContained,
	LocalJSON=SingleOrContained, LocationsInBackup=SingleOrContained, Machine=SingleOrContained,
	MachineSetting=SingleOrContained, Main=SingleOrContained, Manual=SingleOrContained,
	MashMonitorService=SingleOrContained, Medium=SingleOrContained, MemberNoClassName=SingleOrContained,
	Meta=SingleOrContained, NoAttribute=SingleOrContained, NoClassSectionGroup=SingleOrContained,
	NoInstanceName=SingleOrContained, NoVersioning=SingleOrContained, NonSettingKeys=SingleOrContained,
	NonStatic=SingleOrContained, Normal=SingleOrContained, OnlyClassesInUse=SingleOrContained,
	OpenFiles=SingleOrContained, Options=SingleOrContained, Overwrite=SingleOrContained,
	OwnSection=SingleOrContained, Performance=SingleOrContained, Persistent=SingleOrContained,
	Product=SingleOrContained, Public=SingleOrContained, RecordPath=SingleOrContained,
	Registry=SingleOrContained, Regular=SingleOrContained, Relaxed=SingleOrContained, Report=SingleOrContained,
	Reporting=SingleOrContained, Root=SingleOrContained, SERIALIZABLE=SingleOrContained,
	STATIC=SingleOrContained, SameSection=SingleOrContained, SaveOnlySectionItemsNoConfirm=SingleOrContained,
	Section=SingleOrContained, SectionType=SingleOrContained, Sectioned=SingleOrContained,
	SensitiveTypeInternal=SingleOrContained, Serialized=SingleOrContained, ServerSection=SingleOrContained,
	Setting=SingleOrContained, SettingNameAsBaseKey=SingleOrContained, Settings=SingleOrContained,
	SmartStorage=SingleOrContained, Software=SingleOrContained, Source=SingleOrContained,
	StandardSection=SingleOrContained, State=SingleOrContained, Storage=SingleOrContained,
	Subclass=SingleOrContained, System=SingleOrContained, Task=SingleOrContained,
	TemplateOptional=SingleOrContained, Temporal=SingleOrContained, TypeOnly=SingleOrContained,
	Typed=SingleOrContained, USER=SingleOrContained, User=SingleOrContained, UserSetting=SingleOrContained,
	UserSpecific=SingleOrContained, VHDMountable=SingleOrContained, Volatile=SingleOrContained,
	/// <summary>
	/// A further alias here needs an explicit value: a name without one takes one more than the
	/// name before it, 3 + 1 = 4, which is ByKeyOnly.
	/// </summary>
	WebControlSection=SingleOrContained, detailed=SingleOrContained, writable=SingleOrContained
}
}
