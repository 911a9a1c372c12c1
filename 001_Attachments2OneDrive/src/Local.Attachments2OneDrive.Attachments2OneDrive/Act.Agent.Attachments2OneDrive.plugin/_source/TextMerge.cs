using System;
using System.Linq;
using System.Text;

namespace IxviVex
{
	using System;
	using System.IO;
	using Act.Framework;
	using Act.Framework.Contacts;
	using Act.Framework.Companies;
	using Act.Framework.Opportunities;
	using Act.Framework.Groups;
	using Act.Framework.Histories;
	using Act.Shared.Collections;
	using Act.Framework.Activities;

	public class TextMerge
	{
		private ActLibrary ac = null;
		private char fieldSeparator = '|';
		private char openBracket = '«';
		private char closeBracket = '»';

		public TextMerge(ActLibrary actLibrary)
		{
			this.ac = actLibrary;
		}

		public char FieldSeparator
		{
			get { return this.fieldSeparator; }
			set { this.fieldSeparator = value; }
		}

		public char OpenBracket
		{
			get { return this.openBracket; }
			set { this.openBracket = value; }
		}

		public char CloseBracket
		{
			get { return this.closeBracket; }
			set { this.closeBracket = value; }
		}

		public void UseCurlyBrackets()
		{
			this.OpenBracket = '{';
			this.CloseBracket = '}';
		}

		public void UseSquareBrackets()
		{
			this.OpenBracket = '[';
			this.CloseBracket = ']';
		}

		private string ExtractFormatting(string fieldNameAndFormatting, out string formatting, out bool toUpper, out bool toLower)
		{
			string fieldName = fieldNameAndFormatting;
			toUpper = false;
			toLower = false;
			formatting = null;

			if (!string.IsNullOrEmpty(fieldNameAndFormatting))
			{
				if (fieldNameAndFormatting.Contains(":"))
				{
					string[] fieldAndFormatting = fieldNameAndFormatting.Split(':');
					fieldName = fieldAndFormatting[0];
					formatting = fieldAndFormatting[1];

					if (formatting != null)
					{
						switch (formatting.Length)
						{
							case 1:
								char token = formatting[0];
								switch (token)
								{
									case 'u':
									case 'U':
										toUpper = true;
										break;
									case 'l':
									case 'L':
										toLower = true;
										break;
								}
								break;
							case 5:
								switch (formatting)
								{
									case "upper":
									case "Upper":
									case "UPPER":
										toUpper = true;
										break;
									case "lower":
									case "Lower":
									case "LOWER":
										toLower = true;
										break;
								}
								break;
							case 9:
								switch (formatting)
								{
									case "uppercase":
									case "Uppercase":
									case "UPPERCASE":
										toUpper = true;
										break;
									case "lowercase":
									case "Lowercase":
									case "LOWERCASE":
										toLower = true;
										break;
								}
								break;
						}
					}

					if (toUpper || toLower)
						formatting = null;
				}
			}
			return fieldName;
		}

		/// <summary>
		/// Reads the merge-text from a file
		/// </summary>
		/// <param name="filename">The pathname of the file you want to read</param>
		/// <returns>The text that was read from the file</returns>
		public string ReadTemplate(string filename)
		{
			if (File.Exists(filename))
				return File.ReadAllText(filename);
			else
				return string.Empty;
		}

		/// <summary>
		/// Merges template contained in a file
		/// </summary>
		/// <param name="filename">The pathname of the file you want to read</param>
		/// <param name="contact">An Act! contact record</param>
		/// <param name="company">An Act! company record</param>
		/// <param name="group">An Act! group record</param>
		/// <param name="opportunity">An Act! opportunity record</param>
		/// <param name="activity">An Act! activity record</param>
		/// <param name="history">An Act! history record</param>
		/// <param name="myRecord">A reference to your act! mycontact record</param>
		/// <returns>The template once it's been merged with the contact</returns>
		public string MergeFromFile(string filename, Contact contact = null, Company company = null, Group group = null, Opportunity opportunity = null, Activity activity = null, History history = null, Contact myRecord = null)
		{
			string templateText = this.ReadTemplate(filename);
			return this.MergeText(templateText, contact, company, group, opportunity, activity, history, myRecord);
		}

		/// <summary>
		/// merges template comprising Template Merge Tags before replacing the tags with data extracted from Act
		/// </summary>
		/// <param name="templateText">the template you want to merge</param>
		/// <param name="contact">An Act! contact record</param>
		/// <param name="company">An Act! company record</param>
		/// <param name="group">An Act! group record</param>
		/// <param name="opportunity">An Act! opportunity record</param>
		/// <param name="activity">An Act! activity record</param>
		/// <param name="history">An Act! history record</param>
		/// <param name="myRecord">A reference to your act! mycontact record</param>
		/// <param name="rmContact">The Act! contact of the record manager of the records being merged</param>
		/// <param name="myTimezone">The timezone being used (only required when using an activity record)</param>
		/// <returns>The template once it has merged with the contact details</returns>
		public string MergeText(string templateText, Contact contact = null, Company company = null, Group group = null, Opportunity opportunity = null, IActivity activity = null, History history = null, Contact myRecord = null, Contact rmContact = null, TimeZoneInfo myTimezone = null)
		{
			StringBuilder sb = new StringBuilder();
			bool inFieldName = false;
			StringBuilder tagNameBuilder = new StringBuilder();

			if (myRecord == null)
			{
				myRecord = this.ac.Users.GetMyRecord(null);
			}

			if (rmContact == null)
			{
				if (contact != null)
				{
					rmContact = this.ac.Users.GetMyRecord(this.ac.Users.getUser(contact.RecordManagerID));
				}
				else if (company != null)
				{
					rmContact = this.ac.Users.GetMyRecord(this.ac.Users.getUser(company.RecordManagerID));
				}
				else if (group != null)
				{
					rmContact = this.ac.Users.GetMyRecord(this.ac.Users.getUser(group.RecordManagerID));
				}
				else if (opportunity != null)
				{
					rmContact = this.ac.Users.GetMyRecord(this.ac.Users.getUser(opportunity.RecordManagerID));
				}
				else if (activity != null)
				{
					rmContact = this.ac.Users.GetMyRecord(this.ac.Users.getUser(activity.OrganizeUserId));
				}
			}

			string template = templateText;
			int pos = 0;

			while (pos < template.Length)
			{
				string replacement = null;
				char ch = template[pos];
				if (ch == this.OpenBracket)
				{
					inFieldName = true;
				}
				else
				{
					if (ch == this.CloseBracket)
					{
						// finished building the bind-variable name
						if (tagNameBuilder.Length > 0)
						{
							bool toUpper = false;
							bool toLower = false;
							// Now we have to find it and add the value to the StringBuilder
							String[] fullFieldName = tagNameBuilder.ToString().Split(new char[] { this.FieldSeparator }, 2);
							if (fullFieldName.Length == 2 && !string.IsNullOrWhiteSpace(fullFieldName[0]) && !string.IsNullOrWhiteSpace(fullFieldName[1]))
							{
								string recordType = fullFieldName[0].ToLower();
								String formatting;
								String fieldName = this.ExtractFormatting(fullFieldName[1], out formatting, out toUpper, out toLower);
								if (fieldName.EndsWith("#"))
								{
									formatting = "N";
									fieldName = fieldName.TrimEnd('#');
								}

								try
								{
									if (recordType != null)
									{
										switch (recordType)
										{
											case "a":
											case "activity":
												if (activity != null)
												{
													replacement = this.ac.Activities.GetField_String(activity, fieldName, myTimezone);
												}
												break;

											case "c":
											case "contact":
												if (contact != null)
												{
													replacement = this.ac.Contacts.getField_String(contact, fieldName, formatting, "");
												}
												break;

											case "co":
											case "company":
												if (company != null)
												{
													replacement = this.ac.Companies.getField_String(company, fieldName, formatting, "");
												}
												break;

											case "g":
											case "group":
												if (group != null)
												{
													replacement = this.ac.Groups.getField_String(group, fieldName, formatting, "");
												}
												break;

											case "h":
											case "history":
												if (history != null)
												{
													replacement = this.ac.Histories.GetField_String(history, fieldName);
												}
												break;

											case "m":
											case "my":
												if (myRecord != null)
												{
													replacement = this.ac.Contacts.getField_String(myRecord, fieldName, formatting, "");
												}
												break;

											case "o":
											case "opportunity":
												if (opportunity != null)
												{
													replacement = this.ac.Opportunities.getField_String(opportunity, fieldName, formatting, "");
												}
												break;

											case "rm":
											case "recordmanager":
												if (rmContact != null)
												{
													replacement = this.ac.Contacts.getField_String(rmContact, fieldName, formatting, "");
												}
												break;
										}
									}
								}
								catch (Exception ex)
								{
									throw new Exception(string.Format("Field '{0}'. Exception: {1}", tagNameBuilder, ex.Message));
								}
							}
							else
							{
								string tagName = tagNameBuilder.ToString();
								switch (tagName)
								{
									case "day":
									case "Day":
									case "DAY":
										sb.Append(DateTime.Now.ToString("dd"));
										break;

									case "month":
										sb.Append(DateTime.Now.ToString("MMMM").ToLower());
										break;

									case "Month":
										sb.Append(DateTime.Now.ToString("MMMM"));
										break;

									case "MONTH":
										sb.Append(DateTime.Now.ToString("MMMM").ToUpper());
										break;

									case "year":
									case "Year":
									case "YEAR":
										sb.Append(DateTime.Now.ToString("yyyy"));
										break;

									case "mergedate":
									case "MergeDate":
										sb.Append(DateTime.Now.ToString("dd MMMM yyyy"));
										break;

									default:
										replacement = string.Format("{0}{1}{2}", this.OpenBracket, tagNameBuilder, this.CloseBracket);
										break;
								}
							}

							if (!string.IsNullOrWhiteSpace(replacement))
							{
								if (toUpper)
									replacement = replacement.ToUpper();
								else if (toLower)
									replacement = replacement.ToLower();
								sb.Append(replacement);
							}
						}

						tagNameBuilder = new StringBuilder();
						inFieldName = false;
					}

					else
					if (inFieldName)
					{
						//bind variable builder
						tagNameBuilder.Append(ch);
					}
					else
					{
						//text builder
						sb.Append(ch);
					}
				}
				pos++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// merge the template and replace all the tags using the appropriate opportunity information extracted from Act! database
		/// </summary>
		/// <param name="templateText">the template you want to merge</param>
		/// <param name="opportunity">An Act! opportunity record</param>
		/// <returns>The merged text</returns>

		public string MergeText(string templateText, Opportunity opportunity)
		{
			ContactList contacts = opportunity.GetContacts(null);

			Contact contact;
			if ((contacts != null) && (contacts.Count > 0))
			{
				contact = contacts[0] as Contact;
			}
			else
			{
				contact = null;
			}

			CompanyList companies = opportunity.GetCompanies(null);

			Company company;
			if ((companies != null) && (companies.Count > 0))
			{
				company = companies[0] as Company;
			}
			else
			{
				company = null;
			}

			GroupList groups = opportunity.GetGroups(null) as GroupList;

			Group group;
			if (groups != null && groups.Count != 0)
			{
				group = groups[0] as Group;
			}
			else
			{
				group = null;
			}

			return MergeText(templateText, contact, company, group, opportunity);
		}
	}
}
