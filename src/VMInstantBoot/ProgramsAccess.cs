using System.Runtime.CompilerServices;

// InstantBootHelper, InstantBootLogger and the screens are internal: the two programs that share
// them, vm-instant-boot (047) and VMInstantBootUI (070), start from their own executables.
[assembly: InternalsVisibleTo("vm-instant-boot")]
[assembly: InternalsVisibleTo("VMInstantBootUI")]
