/*
 * Collects sync changes for one entity type: modified items in full, plus deleted and removed
 * items as IDs only. The parameterless constructor starts all three lists empty.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;
public class EntityChangeSet<T>
{
    public EntityChangeSet()
    {
        Modified = new List<T>();
        Deleted = new List<Guid>();
        Removed = new List<Guid>();
    }

    /// <summary>
    /// Stores the given lists as they are, so a null argument leaves that property null. The
    /// private setters keep the list references fixed after construction.
    /// </summary>
    public EntityChangeSet(List<T> modified, List<Guid> deleted, List<Guid> removed)
    {
        Modified = modified;
        Deleted = deleted;
        Removed = removed;
    }

    public List<T> Modified { get; private set; }

    public List<Guid> Deleted { get; private set; }

    public List<Guid> Removed { get; private set; }
}
