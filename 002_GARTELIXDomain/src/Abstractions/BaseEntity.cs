/*
 * Empty serializable base class that the backup task and config entities extend.
 */
using System;

namespace GARTELIX.Domain.Abstractions
{
    /// <summary>
    /// 实体基类
    /// </summary>
    [Serializable]
    public class BaseEntity 
    {
        public BaseEntity()
        {
        }
    }
}
