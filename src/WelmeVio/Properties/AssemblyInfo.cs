using System.Runtime.InteropServices;

// The library's GUID: SystemMutexWrapper names its machine-wide lock after it when it is given no id
// (CryptoSafeGuardSettings takes that lock for each job's scan counts, grace period and epoch).
[assembly: Guid("afec8d61-9f21-4560-80af-398e77de954b")]
