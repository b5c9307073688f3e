using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Services;
