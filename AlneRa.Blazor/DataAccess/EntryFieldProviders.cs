/*
 * Declares five provider interfaces, each with a matching class, and none of them has any members.
 * Program registers each pair as a scoped service, so resolving one gives an object with nothing
 * to call.
 */
namespace AlneRa.DataAccess;

// ArchiveEntryCreatorCard injects these providers without calling them; the card's searches go
// through ArtifactEntrySharedHelpers.

public interface IArtifactTypeProvider
{
}

public class ArtifactTypeProvider : IArtifactTypeProvider
{
}

public interface IArtifactStorageLocationProvider
{
}

public class ArtifactStorageLocationProvider : IArtifactStorageLocationProvider
{
}

public interface IArtifactDefectProvider
{
}

public class ArtifactDefectProvider : IArtifactDefectProvider
{
}

public interface IListedNameProvider
{
}

public class ListedNameProvider : IListedNameProvider
{
}

public interface IArchiveEntryTagProvider
{
}

public class ArchiveEntryTagProvider : IArchiveEntryTagProvider
{
}
