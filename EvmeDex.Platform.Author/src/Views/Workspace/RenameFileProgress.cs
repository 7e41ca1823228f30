/*
 * Turns IFileProgress callbacks into RenameComponentsProgressReport values pushed through an
 * IProgress reporter. Each callback builds one report, and its flags say what happened: a new
 * rename starting, an error, a file finished, a total to add, or completion. Per-file reports put
 * only the file name in the header. Their message is indented by four spaces, or prefixed with a
 * dashed marker for errors.
 */
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common;
using System;
using System.IO;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    internal class RenameFileProgress : IFileProgress
    {
        private readonly IProgress<RenameComponentsProgressReport> _reporter;

        public RenameFileProgress(IProgress<RenameComponentsProgressReport> reporter)
        {
            _reporter = reporter;
        }

        public void Start(string msg)
        {
            // Start is the only report that sets startNewRename; count and total stay zero.
            var report = new RenameComponentsProgressReport(
                header: msg,
                message: "",
                count: 0,
                hasError: false,
                completed: false,
                startNewRename: true,
                total: 0);

            _reporter.Report(report);
        }

        public void Status(string msg)
        {
            // A plain status line: the text goes in the header, and the message is empty with
            // every flag cleared.
            var report = new RenameComponentsProgressReport(
                header: msg,
                message: "",
                count: 0,
                hasError: false,
                completed: false,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }

        public void Error(string msg)
        {
            // A general error is not tied to a file, so the text goes in the header with hasError
            // set.
            var report = new RenameComponentsProgressReport(
                header: msg,
                message: "",
                count: 0,
                hasError: true,
                completed: false,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }

        public void FileStatus(string filePath, string msg)
        {
            // Only the name part of the path is reported, e.g. C:\ws\a.docx becomes a.docx.
            string fileName = Path.GetFileName(filePath);

            var report = new RenameComponentsProgressReport(
                header: fileName,
                message: "    " + msg,
                count: 0,
                hasError: false,
                completed: false,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }

        public void FileDone(string filePath, string msg)
        {
            string fileName = Path.GetFileName(filePath);

            // FileDone is the only report with a nonzero count, and each call contributes exactly
            // 1.
            var report = new RenameComponentsProgressReport(
                header: fileName,
                message: "    " + msg,
                count: 1,
                hasError: false,
                completed: false,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }

        public void FileError(string filePath, string msg)
        {
            string fileName = Path.GetFileName(filePath);

            // A file error is marked with hasError and a " --- " prefix instead of the four-space
            // indent used for normal file messages.
            var report = new RenameComponentsProgressReport(
                header: fileName,
                message: " --- " + msg,
                count: 0,
                hasError: true,
                completed: false,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }

        public void AddToTotalCount(int n)
        {
            // This report carries n in total, with empty header and message and every flag
            // cleared; each call reports only the amount passed in.
            var report = new RenameComponentsProgressReport(
                header: "",
                message: "",
                count: 0,
                hasError: false,
                completed: false,
                startNewRename: false,
                total: n);

            _reporter.Report(report); 
        }

        public void Finished(string msg)
        {
            // Finished is the only report that sets completed.
            var report = new RenameComponentsProgressReport(
                header: msg,
                message: "",
                count: 0,
                hasError: false,
                completed: true,
                startNewRename: false,
                total: 0);

            _reporter.Report(report);
        }
    }
}
