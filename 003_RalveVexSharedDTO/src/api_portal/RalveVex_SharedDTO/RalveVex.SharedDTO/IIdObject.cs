/*
 * Contract for objects exposing a read-only Guid identifier; VersioningElementBase implements it
 * with a settable Id.
 */
using System;

namespace RalveVex.SharedDTO
{
	public interface IIdObject
	{
		Guid Id { get; }
	}
}
