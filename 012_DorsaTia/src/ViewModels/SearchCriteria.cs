/*
 * Holds one search condition as a name, a parameter, an operator and a target Type, all settable
 * after construction, and formats the four values into a single labeled line for display or
 * tracing.
 */
using System;
using System.Windows;

using GalaSoft.MvvmLight.Messaging;

using DorsaTia.Models;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Messages;
using DorsaTia.Services;
using DorsaTia.Views;
using System.Runtime.CompilerServices;

namespace DorsaTia.ViewModels
{
    public class SearchCriteria
    {
        #region Constructor
        public SearchCriteria(string name, string parameter, string _operator, Type type)
        {
            this.Name = name;
            this.Parameter = parameter;
            this.Operator = _operator;
            this.Type = type;
        }
        #endregion

        #region Properties
        public string Name { get; set; }
        public string Parameter { get; set; }
        public string Operator { get; set; }
        public Type Type { get; set; }
        #endregion

        #region ToString
        public override string ToString()
        {
            // A null property prints as empty text here, so the output is produced even when
            // fields are unset.
            return $"Name: {this.Name} Parameter: {this.Parameter} Operator: {this.Operator} Type: {this.Type}";
        }
        #endregion
    }
}
