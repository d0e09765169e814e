/*
 * Holds one thread's id, name, total CPU time, CPU usage and running flag as settable properties,
 * copyable through Clone and shown as text by ToString.
 */
using System;

namespace galverex.Threading;

class ThreadInfo : ICloneable
{
	public string Name { get; set; } = string.Empty;
	public ThreadInfo(int id) { Id = id; }
	public ThreadInfo(int id, string name) { Id = id; Name = name; }
	public int Id { get; set; }
	public double TotalCpuTime { get; set; }
	public double CpuUsage { get; set; }
	public bool Running { get; set; }

	public object Clone()
	{
		// Copies all five properties into a new instance.
		return new ThreadInfo(Id) { Name=this.Name, CpuUsage=CpuUsage, TotalCpuTime=TotalCpuTime, Running=this.Running };
	}

	public override string ToString()
	{
		return $"Id:{Id} Name:{Name} cpuUsage:{CpuUsage}";
	}
}
