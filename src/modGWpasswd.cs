/*
 * Resets one mailbox password through the COM admin library from command-line arguments. Main
 * prints a version banner, shows help for -h, --help or no arguments, and parses the arguments
 * into a ParamStruct with CheckArgs. When domain path, user and password are all non-empty, it
 * connects through ConnectToDomain, which fills the shared gSystem. It then sends the request to
 * SetPwdDN or SetPwdGW by mode, and both read gSystem. Every step reports through the vOut
 * overloads and turns exceptions into printed messages and false results, so nothing propagates
 * out of Main.
 */
using System.Diagnostics;
using System;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using AdminTypeLibrary;



namespace gwpasswd
{
	/// <summary>
	/// gSystem holds the connected admin session, so ConnectToDomain must succeed before either
	/// SetPwd method reads it.
	/// </summary>
	internal static class modGWpasswd
	{
		//	global objects
		public static AdminTypeLibrary.System gSystem;

		public static bool blnConnectFlag = false;
		

		[STAThread]
		public static void Main(string[] CmdArgs)
		{
			modGWpasswd.ParamStruct Params;
			// The banner is the assembly's product name plus file major.minor, for example "Name
			// 1.2".
			vOut("\r\n" + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName + " " + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileMajorPart + "." + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileMinorPart + "\r\n");
			try
			{
				// With no arguments, CmdArgs[0] throws IndexOutOfRangeException, and the catch
				// below turns that into the help screen too.
				if (Operators.CompareString(CmdArgs[0], "-h", false) == 0 | Operators.CompareString(CmdArgs[0], "--help", false) == 0)
				{
					modGWpasswd.Help();
					return;
				}
			}
			catch (Exception ex)
			{
                // SetProjectError and ClearProjectError record the exception in the VB Err object
                // and then clear it.
                ProjectData.SetProjectError(ex);
				modGWpasswd.Help();
                ProjectData.ClearProjectError();
				return;
			}

			Params = modGWpasswd.CheckArgs(CmdArgs);
			modGWpasswd.vOut("Domain Path: " + Params.DomainPath, Params.Verbose);
			modGWpasswd.vOut("User: " + Params.User, Params.Verbose);
			// The password is shown masked to its length, so "secret" prints as "******".
			modGWpasswd.vOut("Password: " + new string('*', Params.Password.Length), Params.Verbose);
			// The non-short-circuit & evaluates all three checks, and all must be non-empty. Mode
			// is not checked here; the switch below reports a bad or missing mode as "Nothing to
			// do!".
			if (Operators.CompareString(Params.DomainPath, "", false) != 0 & Operators.CompareString(Params.User, "", false) != 0 & Operators.CompareString(Params.Password, "", false) != 0)
			{
				if (!modGWpasswd.ConnectToDomain(Params.DomainPath))
				{
					modGWpasswd.vOut("ERROR: No Domain Connection, Cannot Continue!");
					return;
				}
				modGWpasswd.vOut("Connected to GroupWise Domain: " + ((AdminTypeLibrary.DIADDomain)modGWpasswd.gSystem.ConnectedDomain).Name, Params.Verbose);

                bool result;
				// CompareString returns 0 on an exact match, so case 0 is equality. The nested
				// switch tests DN first and then GW.
				switch (Operators.CompareString(Params.Mode.ToUpper(), "DN", false))
				{
					case 0:
					    result = modGWpasswd.SetPwdDN(Params);
						break;

					default:
					switch (Operators.CompareString(Params.Mode.ToUpper(), "GW", false))
					{
						case 0:
							result = modGWpasswd.SetPwdGW(Params);
							break;

						default:
							modGWpasswd.vOut("Nothing to do!\r\nCheck command line parameters.");
				            return;
					}
					break;
				}

				if (result)
				{
					modGWpasswd.vOut("Password Set Successfully for " + Params.User);
				}
				else
				{
					modGWpasswd.vOut("Password Set Failed for " + Params.User);
				}
					
				return;
			}
			
			modGWpasswd.vOut("Check command line parameters.");
		}
		
		//	output with newline
		public static void vOut(string line)
		
		{
			System.Console.WriteLine(line);
			return;
		}
		
		//	output with newline if verbose flag is set to true
		public static void vOut(string line, bool verbose)
		
		{
			if (verbose)
			{
				modGWpasswd.vOut(line);
			}
			return;
		}
		
		//	output new line
		public static void vOut()
		
		{
			modGWpasswd.vOut("");
		}
		
		
		//	Command line format:
		//  gwpasswd -d <domain> -u <user> -p <password>
		//  Returns a ParamStruct structure.
		//  ParamStruct Format is:
		//    Domain
		//    User
		//    Password
		//    Verbose
		
		
		//	Check Command Line Arguments and assign properties
		public static modGWpasswd.ParamStruct CheckArgs(string[] CmdArgs)
		
		{
			// i walks the arguments. Each recognised flag with a value advances by 2, and a lone
			// flag or unknown token advances by 1.
			int i = 0;
			modGWpasswd.ParamStruct Params = new modGWpasswd.ParamStruct
			{
				DomainPath = "",
				Password = "",
				User = "",
				Verbose = false, 
				Mode = ""
			};


			// Arithmetic on i is overflow-checked.
			checked
			{
				while (i < CmdArgs.Length)
				{
					try
					{
						switch (Operators.CompareString(CmdArgs[i].ToLower(), "-d", false))
						{
							case 0:
								// -d as the last argument ends parsing and returns what has been
								// gathered so far.
								if (i >= CmdArgs.Length - 1)
								{
									return Params;
								}
								Params.DomainPath = CmdArgs[i + 1];
								i += 2;
								break;

							default:
								switch (Operators.CompareString(CmdArgs[i].ToLower(), "-u", false))
								{
									case 0:
										if (i >= CmdArgs.Length - 1)
										{
											return Params;
										}
										Params.User = CmdArgs[i + 1];
										// A leading dot is stripped, so ".joe.users.eng" becomes
										// "joe.users.eng".
										if (Params.User.StartsWith(".", StringComparison.Ordinal))
										{
											Params.User = Params.User.Remove(0, 1);
										}
										i += 2;
										break;

									default:
									switch (Operators.CompareString(CmdArgs[i].ToLower(), "-p", false))
									{
										case 0:
											if (i >= CmdArgs.Length - 1)
											{
												// -p as the last argument skips only the flag and
												// leaves Password as "".
												i++;
												break;
											}
											Params.Password = CmdArgs[i + 1];
											i += 2;
											break;

										default:
											switch (Operators.CompareString(CmdArgs[i].ToLower(), "-v", false))
											{
												case 0:
													Params.Verbose = true;
													i++;
													break;

												default:
													if (Operators.CompareString(CmdArgs[i].ToLower(), "-m", false) == 0)
													{
														if (i < CmdArgs.Length - 1)
														{
															// Mode is stored uppercased, so "-m dn" is accepted
															// as DN.
															Params.Mode = CmdArgs[i + 1].ToUpper();
															i += 2;
														}
														else
														{
															i++;
														}

														switch (Operators.CompareString(Params.Mode, "DN", false))
														{
															case 0:
																break;

															default:
															switch (Operators.CompareString(Params.Mode, "GW", false))
															{
																case 0:
																	break;

																default:
																	// Mode already holds the rejected value when this
																	// throws. The catch below prints it and parsing
																	// resumes because i has already advanced, and Main
																	// later answers "Nothing to do!".
																	throw new Exception("\r\nInvalid Mode Specified. Valid Options are DN or GW.\r\n");
															}
															break;
														}
													}
													else
													{
														// Unrecognised tokens are skipped one at a time, so
														// "-x foo" takes two iterations.
														i++;
													}
													
													break;
											}
											break;
									}
									break;
								}
								break;
						}
					}

					catch (Exception ex)
					{
						// Errors are reported per token and parsing continues, so CheckArgs
						// returns its partially filled Params without throwing.
						ProjectData.SetProjectError(ex);
						modGWpasswd.vOut("ERROR: Invalid Command Line Arguments");
						modGWpasswd.vOut(ex.Message);
						ProjectData.ClearProjectError();
					}
				}
				return Params;
			}
		}

		
		//	Takes the Params Structure and sets the password using Distinguished Name
		//	ie: uid=joe,cn=users,ou=testou,o=testo
		public static bool SetPwdDN(modGWpasswd.ParamStruct Params)

		{
			AdminTypeLibrary.User Usr = null;
			try
			{
				// The whole -u value is passed as the distinguished name. Type.Missing fills the
				// optional COM argument.
				Usr = ((AdminTypeLibrary.DIADUsers)gSystem.Users).ItemByDN(Params.User,
				System.Type.Missing);
				modGWpasswd.vOut("Full Name: " + Usr.GivenName + " " + Usr.Surname, Params.Verbose);
				// Any failure in the lookup or SetPassword, including a null Usr, lands in the
				// catch and yields false.
				Usr.SetPassword(Params.Password,
				             System.Type.Missing,
				             System.Type.Missing);
			}
			catch (Exception ex)
			{
                ProjectData.SetProjectError(ex);
				modGWpasswd.vOut(ex.Message);
                ProjectData.ClearProjectError();
                return false;
			}


            return true;
		}
		
		//	Takes the Params Structure and sets the password using GroupWise Object ID
		//	gwid.po.domain  ie:  joe.users.eng
		public static bool SetPwdGW(modGWpasswd.ParamStruct Params)
		
		{
			AdminTypeLibrary.User Usr = null;
			// The unanchored, greedy first group means "a.b.c.d" splits into "a.b", "c" and "d".
			// Only the last two dots separate the three parts.
			Regex rgex = new Regex("(\\S+)\\.(\\S+)\\.(\\S+)");

            Match m;

			m = rgex.Match(Params.User);
			
			try
			{
				if (m.Success)
				{
					// The three captured pieces are passed in order as user ID, post office and
					// domain.
					Usr = ((AdminTypeLibrary.DIADUsers)gSystem.Users).Item(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
					vOut("Full Name: " + Usr.GivenName + " " + Usr.Surname, Params.Verbose);
					Usr.SetPassword(Params.Password, Type.Missing, Type.Missing);
				}
				else
				{
					// The exception is thrown here so that an unparsable ID goes through the same
					// catch and message path as lookup failures.
					throw new Exception("Unable to parse User ID");
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vOut(ex.Message);
				ProjectData.ClearProjectError();
				return false;
			}

			return true;
		}
		
		
		//	Connects to a GroupWise Domain
		public static bool ConnectToDomain(string DomainPath)
		{
			// This replaces gSystem on each call, and a failed Connect still leaves the new object
			// assigned.
			try
			{
			    // The ProgID must be registered; if nothing is, CreateObject throws, and false is
			    // returned with gSystem unset.
			    modGWpasswd.gSystem = (AdminTypeLibrary.System) Interaction.CreateObject("NovellGroupWareAdmin");
			    // DomainPath is handed unchanged to Connect, and any failure is printed and
			    // returned as false.
			    modGWpasswd.gSystem.Connect(DomainPath);	
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vOut(ex.Message);
				ProjectData.ClearProjectError();
				return false;
			}

			return true;
		}
		
		//	Help Function
		//	parameters
		//  none
		//  output
		//	to screen of help
        public static void Help()
		{
			
			// Help lists every switch that CheckArgs recognises, plus -h, which Main handles
			// before parsing.
			modGWpasswd.vOut("Command Line Format:\r\n");
			modGWpasswd.vOut("\tgwpasswd -d domainpath -u user -m DN|GW -p newpassword [-v]\r\n");
			modGWpasswd.vOut("Options:\r\n");
			modGWpasswd.vOut("-d\tPath to GroupWise Domain Database (WPDOMAIN.DB) - REQUIRED\r\n");
			modGWpasswd.vOut("-u\tMailbox to reset.");
			modGWpasswd.vOut("\tFormat is Distinguished Name (NDS object in dot notation) ");
			modGWpasswd.vOut("\tor GroupWise Object(GWID.Post Office.Domain), ");
			modGWpasswd.vOut("\tdepending on mode switch (see mode switch below) - REQUIRED\r\n");
			modGWpasswd.vOut("-m\tMode to use to locate user/mailbox.  ");
			modGWpasswd.vOut("\tDN for NDS Distinguished Name or ");
			modGWpasswd.vOut("\tGW for GroupWise object ID - REQUIRED\r\n");
			modGWpasswd.vOut("-p\tNew mailbox password - REQUIRED\r\n");
			modGWpasswd.vOut("-v\tVerbose output - Optional\r\n");
			modGWpasswd.vOut("-h\tThis help message\r\n");
			modGWpasswd.vOut("\r\nGWPASSWD Written By: Sam Porter (sam@porter.example)\r\n");
		}
		
		
		// Parameters used as structure for checking cmd line args
		public struct ParamStruct
		{
			/// <summary>
			/// CheckArgs initialises all string fields to "", so Main can take Length and compare
			/// them without null checks.
			/// </summary>
			public string DomainPath;
			public string User;
			public string Password;
			public bool Verbose;
			public string Mode;
		}

	}
}
