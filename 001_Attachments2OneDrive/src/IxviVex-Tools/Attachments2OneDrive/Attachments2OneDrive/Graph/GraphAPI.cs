/*
 * Resolves a mail folder path split on slashes or backslashes by fetching the first segment
 * directly, then walking each later segment through the current folder's children by exact display
 * name. Returns null, after logging, when the path is blank or any segment can't be found.
 */
using Act.Shared;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{
  public partial class GraphAPI
  {
    public async Task<MailFolder?> GetMailFolder(string? folderPath)
    {
      MailFolder? ret = null;

      if (string.IsNullOrWhiteSpace(folderPath) == true)
      {
        return ret;
      }

      // RemoveEmptyEntries drops doubled or trailing separators, so "Inbox//Sub/" yields two
      // segments, "Inbox" and "Sub".
      string[]? mailFolders = folderPath!.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

      if (mailFolders == null)
      {
        return ret;
      }

      if (mailFolders.Length == 0)
      {
        return ret;
      }

      Logging.WriteLine($"Getting MailFolder {mailFolders[0]}");

      Task<MailFolder> t = Get_MailFolder(mailFolders[0]);

      MailFolder? folders = await t;

      if (folders == null)
      {
        Logging.WriteLine($"Cannot find MailFolder '{mailFolders[0]}'");
        return ret;
      }

      MailFolder? sibling;
      MailFolder? parentFolder = folders;

      // Builds up the resolved path, such as "Inbox/Sub", used only in log messages.
      string folderName = parentFolder.DisplayName;

      if (mailFolders.Length > 1)     // do we need to search additional folders?
      {
        int i = 1;

        while (i < mailFolders.Length)
        {
          Logging.Write($"Searching '{folderName}' for '{mailFolders[i]}'");

          List<MailFolder>? child_folders = await Get_ChildMailFolders(parentFolder.Id);

          if (child_folders == null)
          {
            Logging.WriteLine("No child folders found", false, true, true);
            return ret;
          }

          if (child_folders.Count <= 0)
          {
            Logging.WriteLine("No child folders found", false, true, true);
            return ret;
          }

          // The name match is case-sensitive, and the first child is taken when several share a
          // name.
          sibling = child_folders?.FirstOrDefault(arg => arg.DisplayName == mailFolders[i]);

          if (sibling == null)
          {
            Logging.WriteLine($"Cannot find folder {mailFolders[i]}", null, true, true);
            return ret;
          }

          // The found child becomes the parent whose children the next segment searches.
          parentFolder = sibling;
          folderName += $"/{parentFolder.DisplayName}";

          Logging.WriteLine("Found child folder", false);

          ++i;
        }
      }

      return parentFolder;
    }
  }
}
