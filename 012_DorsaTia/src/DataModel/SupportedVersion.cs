/*
 * Entity of keyed version strings: each row has an Id key and a required Version text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.DataModel
{
    public class SupportedVersion
    {

        [Key]
        public int Id { get; set; }

        [Required]
        public string Version { get; set; }
    }
}
