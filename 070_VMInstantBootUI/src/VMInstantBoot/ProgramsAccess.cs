using System.Runtime.CompilerServices;

// InstantBootHelper, InstantBootLogger and the screens are internal: the two programs that share
// them, VMInstantBoot (047) and VMInstantBootUI (070), start from their own executables.
[assembly: InternalsVisibleTo("VMInstantBoot")]
[assembly: InternalsVisibleTo("VMInstantBootUI")]
