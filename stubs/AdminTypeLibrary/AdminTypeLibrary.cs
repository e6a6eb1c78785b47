// Stand-in for the GroupWise administrative object API (the COM type library AdminTypeLibrary,
// ProgID NovellGroupWareAdmin), which can't be had here. It keeps a domain in a plain text file,
// wpdomain.db, in the domain's folder: line 1 the domain's name, then one user a line, six fields
// split by a tab: GWID, post office, DN, given name, surname, password.
using System.IO;
using System.Runtime.InteropServices;

namespace AdminTypeLibrary
{
	public interface System
	{
		void Connect(string DomainPath);
		object ConnectedDomain { get; }
		object Users { get; }
	}

	[ProgId("NovellGroupWareAdmin")]
	public class SystemClass : System
	{
		private DIADDomain domain;

		public void Connect(string DomainPath)
		{
			domain = new DIADDomain(Path.Combine(DomainPath, "wpdomain.db"));
		}

		public object ConnectedDomain
		{
			get { return domain; }
		}

		public object Users
		{
			get { return new DIADUsers(domain); }
		}
	}

	public class DIADDomain
	{
		internal readonly string FilePath;
		internal readonly string[] Lines;

		internal DIADDomain(string filePath)
		{
			FilePath = filePath;
			Lines = File.ReadAllLines(filePath);
		}

		public string Name
		{
			get { return Lines[0]; }
		}
	}

	public class DIADUsers
	{
		private readonly DIADDomain domain;

		internal DIADUsers(DIADDomain domain)
		{
			this.domain = domain;
		}

		public User ItemByDN(string DN, object Unused)
		{
			return Find(f => Same(f[2], DN), "No user with DN " + DN);
		}

		public User Item(string GWID, string PostOffice, string Domain)
		{
			return Find(f => Same(f[0], GWID) && Same(f[1], PostOffice) && Same(domain.Name, Domain),
				"No user " + GWID + " in post office " + PostOffice + " of domain " + Domain);
		}

		private User Find(global::System.Func<string[], bool> match, string notFound)
		{
			for (int i = 1; i < domain.Lines.Length; i++)
			{
				string[] fields = domain.Lines[i].Split('\t');
				if (fields.Length == 6 && match(fields))
				{
					return new User(domain, i, fields);
				}
			}
			throw new global::System.Exception("Object not found: " + notFound);
		}

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, global::System.StringComparison.OrdinalIgnoreCase);
		}
	}

	public class User
	{
		private readonly DIADDomain domain;
		private readonly int line;
		private readonly string[] fields;

		internal User(DIADDomain domain, int line, string[] fields)
		{
			this.domain = domain;
			this.line = line;
			this.fields = fields;
		}

		public string GivenName
		{
			get { return fields[3]; }
		}

		public string Surname
		{
			get { return fields[4]; }
		}

		public void SetPassword(string NewPassword, object Unused1, object Unused2)
		{
			fields[5] = NewPassword;
			domain.Lines[line] = string.Join("\t", fields);
			File.WriteAllLines(domain.FilePath, domain.Lines);
		}
	}
}
